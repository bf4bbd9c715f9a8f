/*
 * Exposes the shared short property type under a short name, typed as the generic value type base.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal static class ShortProperty
	{
		public static readonly ValueTypePropertyType<short> Type = ShortPropertyType.Instance;
	}
}
