/*
 * Maps content classes to their name strings. The first two names carry a Base prefix, and the
 * middle group holds the current settings names. Entries suffixed _OUTDATED sit alongside these
 * with different values.
 */
namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal sealed class ClassNames
    {
        public static readonly string Page = "Base:Page";
        public static readonly string EmptyObject = "Base:AbstractObject";

        /// <summary>
        /// ApTextSettings and ApToggleButton pass these two values when they create their
        /// ContentClass objects.
        /// </summary>
        public static readonly string Text = "ApTextSettings";
        public static readonly string ToggleOnOff = "ApToggleButton";

        public static readonly string ToolbarButton = "ApButtonSettings.Toolbar";
        public static readonly string Button_OUTDATED = "ApButtonSettings";
        public static readonly string Image = "ApImageSettings";
        public static readonly string PathImage = "ApPathImageSettings";
        public static readonly string Dynamic = "ApDynamicSettings";
        public static readonly string Video = "ApVideoSettings";
        public static readonly string Scrollbox_OUTDATED = "ScrollBox1";
        public static readonly string ScrollboxSettings_OUTDATED = "ApScrollBoxSettings";
        public static readonly string Smart_OUTDATED = "SmartControl";

        public static readonly string Image_OUTDATED = "ImageControl";
        public static readonly string PathImage_OUTDATED = "PathImageControl";
        public static readonly string Dynamic_OUTDATED = "DynamicControl";
        public static readonly string Text_OUTDATED = "TextControl";
        /// <summary>
        /// Its value matches the literal that ApToggleButton passes as the third ContentClass
        /// argument, next to ToggleOnOff.
        /// </summary>
        public static readonly string ToggleOnOff_OUTDATED = "ToggleOnOff";
        public static readonly string Video_OUTDATED = "VideoControl";
    }
}
