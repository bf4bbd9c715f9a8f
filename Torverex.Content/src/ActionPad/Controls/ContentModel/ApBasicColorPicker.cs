/*
 * Describes the basic colour-picker content class. Its properties are a ProPhoto colour defaulting
 * to black, a gradient background defaulting to the gray gradient, a shape enum defaulting to
 * RoundRectangle and an Hsv string defaulting to empty. The static constructor marks the first
 * three inspectable, leaves Hsv without attributes, then builds the class and its type.
 * ApColorPicker and ApColorPickerWheel list this class as a parent, and reading its Class from
 * their constructors runs this constructor first.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApBasicColorPicker
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly ProPhotoColorPropertyDescriptor PropertyColor =
            new ProPhotoColorPropertyDescriptor(
                "Color",
                "Color",
                ContentObjectPropertyAccess.FullAccess,
                Scripting.Compatibility.ProPhotoColors.Black,
                description: A.SE.PY);

        public static readonly ProPhotoGradientPropertyDescriptor PropertyBackground =
            new ProPhotoGradientPropertyDescriptor(
                "Background",
                "Background",
                ContentObjectPropertyAccess.FullAccess,
                Scripting.Compatibility.ProPhotoGradient.GrayGradient,
                description: A.SE.AY);


        /// <summary>
        /// The enum type object comes from ApColorPickerShapeModeType.Type, and reading that static
        /// field makes sure its initializer has run before this descriptor is built.
        /// </summary>
        public static readonly EnumPropertyDescriptor<ApColorPickerShapeMode> PropertyShape =
            new EnumPropertyDescriptor<ApColorPickerShapeMode>(
                "Shape",
                "Shape",
                ContentObjectPropertyAccess.FullAccess,
                ApColorPickerShapeModeType.Type,
                ApColorPickerShapeMode.RoundRectangle,
                description: A.SE.IY);


        /// <summary>
        /// Hsv takes the same description value as Color.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyHsv =
            new StringPropertyDescriptor(
                "Hsv",
                "Hsv",
                ContentObjectPropertyAccess.FullAccess,
                "", description: A.SE.PY);

        static ApBasicColorPicker()
        {
            var properties =
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyBackground.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyShape.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyHsv,
                };

            Class = new ContentClass(nameof(ApBasicColorPicker), nameof(ApBasicColorPicker)?.Localize(),
                A.ME.M, properties);

            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
