/*
 * Exposes the shared 3D size collection property type under a short name, typed as the generic
 * collection type base.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal static class Size3DCollectionProperty
	{
		public static readonly CollectionPropertyType<global::Torverex.Scripting.Compatibility.Size3D> Type = Size3DCollectionPropertyType.Instance;
	}
}
