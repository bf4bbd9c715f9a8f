/*
 * Describes the editable text properties of the page Text content class and registers them as one
 * ContentClass with a matching ContentObjectType. Static field initializers first build three enum
 * property types. The static constructor then creates the ten property descriptors, tags each with
 * the inspectable attribute, gathers them into one array, and builds Class and then Type from it.
 * Every descriptor grants full access and is tied to ClassIdentifiers.Text, which holds the same
 * identifier string the class is created with.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApTextSettings
    {
        /// <summary>
        /// Class and Type stay null until the static constructor finishes; that constructor runs
        /// before any static member of ApTextSettings is first used.
        /// </summary>
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        /// <summary>
        /// These enum property types belong to this class alone. Static field initializers run
        /// before the static constructor body, so they are ready when the alignment and line format
        /// descriptors below take them.
        /// </summary>
        private static readonly EnumPropertyType<ApHorizontalAlignmentMode> _apHorizontalAlignmentModeEnum =
            new EnumPropertyType<ApHorizontalAlignmentMode>("ApTextSettings.ApHorizontalAlignmentMode");
        private static readonly EnumPropertyType<ApVerticalAlignmentMode> _apVerticalAlignmentMode =
            new EnumPropertyType<ApVerticalAlignmentMode>("ApTextSettings.ApVerticalAlignmentMode");
        private static readonly EnumPropertyType<ApLineFormatMode> _apLineFormatMode =
            new EnumPropertyType<ApLineFormatMode>("ApTextSettings.ApLineFormatMode");

        /// <summary>
        /// Each descriptor field is assigned once in the static constructor, and readonly keeps it
        /// from being replaced afterwards.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyBold;
        public static readonly BoolPropertyDescriptor PropertyItalic;
        public static readonly ProPhotoColorPropertyDescriptor PropertyActiveTextColor;
        public static readonly ProPhotoColorPropertyDescriptor PropertyInactiveTextColor;
        public static readonly EnumPropertyDescriptor<ApHorizontalAlignmentMode> PropertyTextHAlign;
        public static readonly EnumPropertyDescriptor<ApVerticalAlignmentMode> PropertyTextVAlign;
        public static readonly EnumPropertyDescriptor<ApLineFormatMode> PropertyLineFormat;
        public static readonly Thickness2DPropertyDescriptor PropertyTextPadding;
        public static readonly StringPropertyDescriptor PropertyToolTip;
        public static readonly BoolPropertyDescriptor PropertyEllipsis;

        /// <summary>
        /// The order matters: every descriptor must be assigned before the props array reads it,
        /// and Class must exist before Type reads its DisplayName and Identifier.
        /// </summary>
        static ApTextSettings()
        {
            PropertyBold = new BoolPropertyDescriptor(
                "Bold",
                "Bold",
                ContentObjectPropertyAccess.FullAccess,
                false,
                "Sets font style to bold",
                ClassIdentifiers.Text);
            PropertyItalic = new BoolPropertyDescriptor(
                "Italic",
                "Italic",
                ContentObjectPropertyAccess.FullAccess,
                false,
                "Sets font style to italic",
                ClassIdentifiers.Text);

            // Both text colors default to ProPhotoColors.Black, so the active and inactive values
            // are equal until one of them is edited.
            PropertyActiveTextColor = new ProPhotoColorPropertyDescriptor(
                "ColorActive",
                "Active Text Color",
                ContentObjectPropertyAccess.FullAccess,
                ProPhotoColors.Black,
                "Active Text color",
                ClassIdentifiers.Text);
            PropertyInactiveTextColor = new ProPhotoColorPropertyDescriptor(
                "ColorInactive",
                "Inactive Text Color",
                ContentObjectPropertyAccess.FullAccess,
                ProPhotoColors.Black,
                "Inactive Text color",
                ClassIdentifiers.Text);

            // Text starts centered on both axes, and LineFormat defaults to MultiLine, so wrapping
            // applies until that property is changed.
            PropertyTextHAlign = new EnumPropertyDescriptor<ApHorizontalAlignmentMode>(
                "TextHAlign",
                "ApHorizontalAlignmentMode",
                ContentObjectPropertyAccess.FullAccess,
                _apHorizontalAlignmentModeEnum,
                ApHorizontalAlignmentMode.Center,
                "Specifies the horizontal alignment of the button text.",
                ClassIdentifiers.Text);
            PropertyTextVAlign = new EnumPropertyDescriptor<ApVerticalAlignmentMode>(
                "TextVAlign",
                "ApVerticalAlignmentMode",
                ContentObjectPropertyAccess.FullAccess,
                _apVerticalAlignmentMode,
                ApVerticalAlignmentMode.Center,
                "Specifies the vertical alignment of the button text.",
                ClassIdentifiers.Text);
            PropertyLineFormat = new EnumPropertyDescriptor<ApLineFormatMode>(
                "LineFormat",
                "ApLineFormatMode",
                ContentObjectPropertyAccess.FullAccess,
                _apLineFormatMode,
                ApLineFormatMode.MultiLine,
                "Specifies if text is displayed one line only or wrapped on many lines.",
                ClassIdentifiers.Text);

            // Padding defaults to Thickness2D.Empty, and the tool tip below defaults to null
            // through default(string).
            PropertyTextPadding = new Thickness2DPropertyDescriptor(
                "TextPadding",
                "Text Padding",
                ContentObjectPropertyAccess.FullAccess,
                Thickness2D.Empty,
                "TextPadding",
                ClassIdentifiers.Text);
            PropertyToolTip = new StringPropertyDescriptor(
                "ToolTip",
                "Tool Tip",
                ContentObjectPropertyAccess.FullAccess,
                default(string),
                "Text Message for Tool Tip",
                ClassIdentifiers.Text);
            PropertyEllipsis = new BoolPropertyDescriptor(
                "Ellipsis",
                "Ellipsis",
                ContentObjectPropertyAccess.FullAccess,
                false,
                "Sets whether text ellipsis is applied to the text when needed",
                ClassIdentifiers.Text);

            // Each entry is the value AddAttributes returns after the inspectable attribute is
            // added; only the tool tip also gets the multi-line attribute. The array order is the
            // order in which the properties are handed to the ContentClass.
            var props = new ContentObjectPropertyDescriptor[]
            {
                PropertyBold.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyItalic.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                PropertyActiveTextColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyInactiveTextColor.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                PropertyTextHAlign.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTextVAlign.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyLineFormat.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTextPadding.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                PropertyToolTip.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyMultiLineAttribute()),

                PropertyEllipsis.AddAttributes(new ContentObjectPropertyInspectableAttribute())
            };

            // The first argument repeats the literal held in ClassIdentifiers.Text, and
            // ClassNames.Text supplies the name ApTextSettings.
            Class = new ContentClass("Page:Text", "Text", ClassNames.Text, props);
            // Type takes its display name and identifier from Class rather than from new literals,
            // so the two cannot drift apart.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
