/*
 * Describes a property holding a collection of Size2D values, always bound to
 * Size2DCollectionProperty.Type. One constructor takes a separate identifier and display name, the
 * other a single name. Both default the initial value to null and pass it to the base after the
 * type, ahead of access, description and category.
 */
using System.Diagnostics.CodeAnalysis;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal sealed class Size2DCollectionPropertyDescriptor : ValueTypePropertyDescriptor<CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size2D>>
	{
		public Size2DCollectionPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size2D> initialValue = null, string description = null, string category = null)
			: base(identifier, displayName, Size2DCollectionProperty.Type, initialValue, access, description, category)
		{
		}
		
		public Size2DCollectionPropertyDescriptor(string name, ContentObjectPropertyAccess access, CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size2D> initialValue = null, string description = null, string category = null)
			: base(name,Size2DCollectionProperty.Type, initialValue, access, description, category)
		{
		}
	}
}
