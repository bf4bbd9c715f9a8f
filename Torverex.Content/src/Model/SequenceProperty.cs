/*
 * Defines the property type for a reference to one Sequence object, named "Sequence"; it is
 * created once and shared through Type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal static class SequenceProperty
	{
		public static readonly ObjectRefPropertyType Type = new ObjectRefPropertyType("Sequence", Sequence.Class);
	}
}
