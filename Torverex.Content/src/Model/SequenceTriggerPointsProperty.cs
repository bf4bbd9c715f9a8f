/*
 * Defines the property type for a collection of references to SequenceTriggerPoint objects, named
 * "TriggerPoints"; it is created once and shared through Type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal static class SequenceTriggerPointsProperty
	{
		public static readonly ObjectRefCollectionPropertyType Type = new ObjectRefCollectionPropertyType("TriggerPoints", SequenceTriggerPoint.Class);
	}
}
