/*
 * Defines the content-model class and object type for an advance color picker control, built once
 * in the static constructor. Its only property, MapToRgb, is marked inspectable and has a
 * ColorActionObject with no spec as its default value.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApAdvanceColorPicker
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly ColorActionObjectPropertyDescriptor PropertyMaptoRgb;
        static ApAdvanceColorPicker()
        {
            PropertyMaptoRgb = new ColorActionObjectPropertyDescriptor("MapToRgb", "Map To RGB", ContentObjectPropertyAccess.FullAccess, new ColorActionObject(null), Properties.Resources.MapToRgbDescription);
            ContentObjectPropertyDescriptor[] propertyDescriptors =
            {
                PropertyMaptoRgb.AddAttributes(new ContentObjectPropertyInspectableAttribute())
            };
            const string identifier = "AdvanceColorPicker";
            const string displayName = "Advance Color Picker";

            Class = new ContentClass(displayName, identifier, displayName, propertyDescriptors);
            // Reads the names from Class, so it must run after Class is assigned; in the other
            // order it would dereference a null Class.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);

        }
    }
}
