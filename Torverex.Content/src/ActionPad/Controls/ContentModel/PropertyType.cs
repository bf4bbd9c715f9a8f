/*
 * Exposes one shared enum property type for ApArrangementMode values, registered under the name
 * ArrangementMode.
 */
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    static class PropertyType
    {
        public static readonly EnumPropertyType<Torverex.Content.ActionPad.Controls.ContentModel.ApArrangementMode> EnumProperty = new EnumPropertyType<Torverex.Content.ActionPad.Controls.ContentModel.ApArrangementMode>("ArrangementMode");
    }
}
