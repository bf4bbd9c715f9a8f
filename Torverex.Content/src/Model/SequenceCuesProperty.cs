/*
 * Defines the property type for a collection of references to SequenceCue objects, named "Cues";
 * it is created once and shared through Type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal static class SequenceCuesProperty
	{
		public static readonly ObjectRefCollectionPropertyType Type = new ObjectRefCollectionPropertyType("Cues", SequenceCue.Class);
	}
}
