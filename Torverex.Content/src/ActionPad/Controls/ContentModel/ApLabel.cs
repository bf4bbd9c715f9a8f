/*
 * Declares the label control's content class, "apc:ap_label", derived from ApControl.Class. It has
 * fourteen fully accessible, inspectable properties covering text, font, colors, background
 * gradient, shape, alignment, line wrapping, ellipsis and padding. Three private enum property
 * types are created as static field initializers, which run before the static constructor, so they
 * are ready when the alignment and line-format descriptors use them. The constructor builds every
 * descriptor first, then the Class from them, then Type from the Class.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApLabel
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        /// <summary>
        /// Label text alignment gets its own enum type, named "ApTextHAlignmentMode", over the same
        /// ApHorizontalAlignmentMode values. It does not use the shared ApHorizontalAlignmentType
        /// that image alignment uses.
        /// </summary>
        private static readonly EnumPropertyType<ApHorizontalAlignmentMode> TextHAlignmentType =
            new EnumPropertyType<ApHorizontalAlignmentMode>("ApTextHAlignmentMode");

        /// <summary>
        /// This is the vertical counterpart, named "ApTextVAlignmentMode".
        /// </summary>
        private static readonly EnumPropertyType<ApVerticalAlignmentMode> TextVAlignmentType =
            new EnumPropertyType<ApVerticalAlignmentMode>("ApTextVAlignmentMode");

        /// <summary>
        /// Named "ApLineFormatMode", so it is a different instance, with a different name, from
        /// ApLineFormatType.Instance ("ApLineFormat") in ApPropertyTypes, even though both wrap
        /// ApLineFormatMode.
        /// </summary>
        private static readonly EnumPropertyType<ApLineFormatMode> LineFormatType =
            new EnumPropertyType<ApLineFormatMode>("ApLineFormatMode");

        public static readonly StringPropertyDescriptor PropertyText;
        public static readonly ProPhotoColorPropertyDescriptor PropertyTextColor;
        public static readonly ApFontFamilyStringPropertyDescriptor PropertyFont;
        public static readonly IntPropertyDescriptor PropertyFontSize;
        public static readonly BoolPropertyDescriptor PropertyBold;
        public static readonly BoolPropertyDescriptor PropertyItalic;
        public static readonly ProPhotoGradientPropertyDescriptor PropertyBackground;
        public static readonly EnumPropertyDescriptor<ApShapeMode> PropertyShape;
        public static readonly EnumPropertyDescriptor<ApHorizontalAlignmentMode> PropertyTextHAlign;
        public static readonly EnumPropertyDescriptor<ApVerticalAlignmentMode> PropertyTextVAlign;
        public static readonly EnumPropertyDescriptor<ApLineFormatMode> PropertyLineFormat;
        public static readonly BoolPropertyDescriptor PropertyEllipsis;
        public static readonly Thickness2DPropertyDescriptor PropertyTextPadding;
        public static readonly ProPhotoColorPropertyDescriptor PropertyBorderColor;

        static ApLabel()
        {
            // The text defaults to null, not an empty string, and is marked multi-line later in
            // the Class array.
            PropertyText = new StringPropertyDescriptor(
                "text", "text",
                ContentObjectPropertyAccess.FullAccess,
                null, "文字列", null);

            // The text color defaults to ProPhotoColors.Black.
            PropertyTextColor = new ProPhotoColorPropertyDescriptor(
                "textColor", "制御内に表時される文字の色を表します。",
                ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black,
                "文字色", null);

            // The default font name comes from ApFontFamilyModel.DefaultFontName, and the
            // descriptor is the ActionPad-specific font-family string type.
            PropertyFont = new ApFontFamilyStringPropertyDescriptor(
                "font", "font",
                ContentObjectPropertyAccess.FullAccess,
                ApFontFamilyModel.DefaultFontName, "フォント", null);

            // The size defaults to 18, and the Class array limits it to the range 1 through 200.
            PropertyFontSize = new IntPropertyDescriptor(
                "fontSize", "制御内に表時される文字の大きさを指定できます。",
                ContentObjectPropertyAccess.FullAccess,
                18, "フォントサイズ", null);

            PropertyBold = new BoolPropertyDescriptor(
                "bold", "制御内に表時される文字の太さを表します。",
                ContentObjectPropertyAccess.FullAccess,
                false,
                "太字", null);

            PropertyItalic = new BoolPropertyDescriptor(
                "italic", "制御内に表時される文字のスタイルを傾けられます。",
                ContentObjectPropertyAccess.FullAccess,
                false,
                "斜体", null);

            // The background is a gradient, not a single color, and defaults to
            // ProPhotoGradient.GrayGradient.
            PropertyBackground = new ProPhotoGradientPropertyDescriptor(
                "background", "制御の背景を表します。",
                ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.GrayGradient,
                "背景", null);

            // The shape uses the shared ApShapeType.Instance and defaults to Box.
            PropertyShape = new EnumPropertyDescriptor<ApShapeMode>(
                "shape", "shape",
                ContentObjectPropertyAccess.FullAccess, ApShapeType.Instance, ApShapeMode.Box,
                "形状", null);

            // Both text alignments default to Center and use the private text alignment types
            // declared above.
            PropertyTextHAlign = new EnumPropertyDescriptor<ApHorizontalAlignmentMode>(
                  "textHAlign", "ApTextHAlignmentMode",
                  ContentObjectPropertyAccess.FullAccess, TextHAlignmentType, ApHorizontalAlignmentMode.Center,
                  "水平文字配置", null);

            PropertyTextVAlign = new EnumPropertyDescriptor<ApVerticalAlignmentMode>(
                  "textVAlign", "ApTextVAlignmentMode",
                  ContentObjectPropertyAccess.FullAccess, TextVAlignmentType, ApVerticalAlignmentMode.Center,
                  "垂直文字配置", null);

            // The line format defaults to MultiLine.
            PropertyLineFormat = new EnumPropertyDescriptor<ApLineFormatMode>(
                "lineFormat", "ApLineFormatMode",
                ContentObjectPropertyAccess.FullAccess,
                LineFormatType, ApLineFormatMode.MultiLine,
                "文字行折り返し", null);

            // Ellipsis is off by default.
            PropertyEllipsis = new BoolPropertyDescriptor(
                "ellipsis", "制御内の文字列を省略する際親要素からはみ出した分を省略する場合は「…」、行数を省略する場合は「(○行)」を表示するか否かを表す。",
                ContentObjectPropertyAccess.FullAccess, false,
                "文字省略", null);

            // The padding starts as Thickness2D.Empty.
            PropertyTextPadding = new Thickness2DPropertyDescriptor(
                "textPadding", "制御内に表時される文字と制御の境界線の四隅の隙間を表します。",
                ContentObjectPropertyAccess.FullAccess, Thickness2D.Empty,
                "文字余白", null);

            // The border color defaults to black, the same as the text color.
            PropertyBorderColor = new ProPhotoColorPropertyDescriptor(
                "borderColor", "制御の背景形状の境界線の色を表します。",
                ContentObjectPropertyAccess.FullAccess, ProPhotoColors.Black, "境界線の色", null);

            // The array lists properties in a different order from the fields above: shape comes
            // before bold, and background is second to last.
            Class = new ContentClass(
                "ラベル制御", "apc:ap_label",
                ApContentResources.Label,
                ApControl.Class,
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyText.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyMultiLineAttribute()),
                    PropertyTextColor.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyFont.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyFontSize.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(1, 200)),
                    PropertyShape.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyBold.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyItalic.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyTextHAlign.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyTextVAlign.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyLineFormat.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyEllipsis.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyTextPadding.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyBackground.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyBorderColor.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                },
                null);

            // Built after Class because it copies the class's display name and identifier.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
