/*
 * Defines the toggle button content class with two toggle properties. One is an older boolean
 * property with full access. The other is a V2 enumeration property with runtime read-write access
 * that starts at ApToggleState.StateStop. Only the V2 property carries the published attribute.
 * The class is created with ApButtonSettings.Class passed before the property array and is then
 * wrapped in Type.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApToggleButton
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;
        public static readonly BoolPropertyDescriptor PropertyToggleOnOff;
        public static readonly EnumPropertyDescriptor<ApToggleState> PropertyToggleOnOffV2;

        static ApToggleButton()
        {
            PropertyToggleOnOff = new BoolPropertyDescriptor(
                "ToggleOnOff",
                "ToggleOnOff",
                ContentObjectPropertyAccess.FullAccess,
                false,
                default(string),
                default(string));
            // Uses the shared enumeration from ApToggleStateEnumeration and reuses ToggleOnOff,
            // the display name of the boolean property.
            PropertyToggleOnOffV2 = new EnumPropertyDescriptor<ApToggleState>(
                "ToggleOnOffV2",
                "ToggleOnOff",
                ContentObjectPropertyAccess.RuntimeReadWrite,
                ApToggleStateEnumeration.Enumeration,
                ApToggleState.StateStop,
                default(string),
                default(string));

            var props = new ContentObjectPropertyDescriptor[] {PropertyToggleOnOff, PropertyToggleOnOffV2.AddAttributes(new ContentObjectPropertyPublishedAttribute())};
            Class = new ContentClass("Page:ToggleOnOff", ClassNames.ToggleOnOff, "ToggleOnOff", ApButtonSettings.Class, props);
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
