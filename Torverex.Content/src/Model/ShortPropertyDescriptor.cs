/*
 * Describes a short-valued property that is always bound to ShortProperty.Type. One constructor
 * takes a separate identifier and display name, the other a single name. Both default the initial
 * value to 0 and reorder their arguments into the base's order: type, initial value, access,
 * description, category.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.Content.Model
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Public exported class must be in own file.")]
	internal sealed class ShortPropertyDescriptor : ValueTypePropertyDescriptor<short>
	{
		public ShortPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, short initialValue = 0, string description = null, string category = null)
			: base(identifier, displayName, ShortProperty.Type, initialValue, access, description, category)
		{
		}
		
		public ShortPropertyDescriptor(string name, ContentObjectPropertyAccess access, short initialValue = 0, string description = null, string category = null)
			: base(name, ShortProperty.Type, initialValue, access, description, category)
		{
		}
	}
}
