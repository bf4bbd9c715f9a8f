/*
 * Exposes the shared RGBW color collection property type under a short name, typed as the generic
 * collection base rather than the concrete class.
 */
using System.Diagnostics.CodeAnalysis;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal static class RgbwColorCollectionProperty
	{
		public static readonly CollectionPropertyType<RgbwColor> Type = RgbwColorCollectionPropertyType.Instance;
	}
}
