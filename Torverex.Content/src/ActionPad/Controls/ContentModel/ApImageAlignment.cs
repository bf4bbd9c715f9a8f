/*
 * Declares the content class "apc:ap_image_alignment", which holds background-image placement
 * settings for two states, active and inactive. Each state gets the same trio of enum properties:
 * horizontal alignment, vertical alignment and arrangement style. All six are fully accessible,
 * inspectable and filed under ApCategories.BackgroundImage. Unlike ApIFrame and ApImage, this
 * class is built without ApControl.Class as a base. The static constructor fills every field once
 * and creates Type last, from Class.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public static class ApImageAlignment
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;
        public static readonly EnumPropertyDescriptor<ApHorizontalAlignmentMode> PropertyActiveBackgroundImageHAlign;
        public static readonly EnumPropertyDescriptor<ApVerticalAlignmentMode> PropertyActiveBackgroundImageVAlign;
        public static readonly EnumPropertyDescriptor<ApArrangementMode> PropertyActiveBackgroundImageStyle;
        public static readonly EnumPropertyDescriptor<ApHorizontalAlignmentMode> PropertyInactiveBackgroundImageHAlign;
        public static readonly EnumPropertyDescriptor<ApVerticalAlignmentMode> PropertyInactiveBackgroundImageVAlign;
        public static readonly EnumPropertyDescriptor<ApArrangementMode> PropertyInactiveBackgroundImageStyle;

        /// <summary>
        /// The order matters: all six descriptors must exist before the Class array refers to them.
        /// </summary>
        static ApImageAlignment()
        {
            // Horizontal alignment uses the shared ApHorizontalAlignmentType.Instance, so its enum
            // type name is "ApHorizontalAlignmentMode"; it defaults to Center.
            PropertyActiveBackgroundImageHAlign = new EnumPropertyDescriptor<ApHorizontalAlignmentMode>(
                "activeBackgroundImageHAlign", "ボタン非アクティブ状態の背景画像水平方向の配置を表します。",
                ContentObjectPropertyAccess.FullAccess,
                ApHorizontalAlignmentType.Instance, ApHorizontalAlignmentMode.Center, "アクティブ時背景画像配置H", ApCategories.BackgroundImage);

            // This is the vertical counterpart, which also defaults to Center and takes its enum
            // type from ApVerticalAlignmentType.Instance.
            PropertyActiveBackgroundImageVAlign = new EnumPropertyDescriptor<ApVerticalAlignmentMode>(
                "activeBackgroundImageVAlign", "ボタン非アクティブ状態の背景画像垂直方向の配置を表します。",
                ContentObjectPropertyAccess.FullAccess,
                ApVerticalAlignmentType.Instance, ApVerticalAlignmentMode.Center, "アクティブ時背景画像配置V", ApCategories.BackgroundImage);

            // The arrangement style defaults to Fit, using ApArrangementType.Instance.
            PropertyActiveBackgroundImageStyle = new EnumPropertyDescriptor<ApArrangementMode>(
                "activeBackgroundImageStyle", "ボタン非アクティブ状態の背景画像の配列方法を表します。",
                ContentObjectPropertyAccess.FullAccess,
                ApArrangementType.Instance, ApArrangementMode.Fit, "アクティブ時背景画像配置方法", ApCategories.BackgroundImage);

            // The inactive trio repeats the active one with an "inactive" key prefix and the same
            // defaults, so both states start out placed identically.
            PropertyInactiveBackgroundImageHAlign = new EnumPropertyDescriptor<ApHorizontalAlignmentMode>(
                "inactiveBackgroundImageHAlign", "ボタン非アクティブ状態の背景画像水平方向の配置を表します。",
                ContentObjectPropertyAccess.FullAccess,
                ApHorizontalAlignmentType.Instance, ApHorizontalAlignmentMode.Center, "非アクティブ時背景画像配置H", ApCategories.BackgroundImage);

            PropertyInactiveBackgroundImageVAlign = new EnumPropertyDescriptor<ApVerticalAlignmentMode>(
                "inactiveBackgroundImageVAlign", "ボタン非アクティブ状態の背景画像垂直方向の配置を表します。",
                ContentObjectPropertyAccess.FullAccess,
                ApVerticalAlignmentType.Instance, ApVerticalAlignmentMode.Center, "非アクティブ時背景画像配置V", ApCategories.BackgroundImage);

            PropertyInactiveBackgroundImageStyle = new EnumPropertyDescriptor<ApArrangementMode>(
                "inactiveBackgroundImageStyle", "ボタン非アクティブ状態の背景画像の配列方法を表します。",
                ContentObjectPropertyAccess.FullAccess,
                ApArrangementType.Instance, ApArrangementMode.Fit, "非アクティブ時背景画像配置方法", ApCategories.BackgroundImage);

            // Each descriptor is registered through AddAttributes with its own new
            // ContentObjectPropertyInspectableAttribute. The active state comes before the
            // inactive one, and within each state the order is H, V, then style.
            Class = new ContentClass(
                "画像位置設定", "apc:ap_image_alignment",
                ApContentResources.ImageAlignment,
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyActiveBackgroundImageHAlign.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyActiveBackgroundImageVAlign.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyActiveBackgroundImageStyle.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyInactiveBackgroundImageHAlign.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyInactiveBackgroundImageVAlign.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                    PropertyInactiveBackgroundImageStyle.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute()),
                },
                null);

            // Reuses the class's display name and identifier, so the type carries the same
            // identifier as the class.
            Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
        }
    }
}
