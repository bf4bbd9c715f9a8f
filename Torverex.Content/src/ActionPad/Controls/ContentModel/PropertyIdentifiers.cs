namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Texts of the content model (PropertyIdentifiers); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class PropertyIdentifiers
    {
        public static readonly string AP_ROOT = "AP_ROOT";

        public static readonly string BACKGROUND = "BACKGROUND";

        public static readonly string BACKGROUND_IMAGE = "BACKGROUND_IMAGE";

        public static readonly string BACKGROUND_IMAGE_HALIGN = "BACKGROUND_IMAGE_HALIGN";

        public static readonly string BACKGROUND_IMAGE_STYLE = "BACKGROUND_IMAGE_STYLE";

        public static readonly string BACKGROUND_IMAGE_VALIGN = "BACKGROUND_IMAGE_VALIGN";

        public static readonly string CHILD_ITEMS = "CHILD_ITEMS";

        public static readonly string FADER_VALUE = "FADER_VALUE";

        public static readonly string IMAGE = "IMAGE";

        public static readonly string MAX_VALUE = "MAX_VALUE";

        public static readonly string MIN_VALUE = "MIN_VALUE";

        public static readonly string ORIENTATION = "ORIENTATION";

        public static readonly string PAGE_BACKGROUND_COLOR_ACTIVE = "PAGE_BACKGROUND_COLOR_ACTIVE";

        public static readonly string PAGE_BACKGROUND_COLOR_HOVER = "PAGE_BACKGROUND_COLOR_HOVER";

        public static readonly string PAGE_BACKGROUND_COLOR_INACTIVE = "PAGE_BACKGROUND_COLOR_INACTIVE";

        public static readonly string PAGE_ICON = "PAGE_ICON";

        public static readonly string PAGE_INDEX = "PAGE_INDEX";

        public static readonly string POSITION = "POSITION";

        public static readonly string SHAPE = "SHAPE";

        public static readonly string SIZE = "SIZE";

        public static readonly string STEP_VALUE = "STEP_VALUE";

        public static readonly string TEXT = "TEXT";

        public static readonly string TEXT_COLOR = "TEXT_COLOR";

        public static readonly string TEXT_COLOR_HOVER = "TEXT_COLOR_HOVER";

        public static readonly string TEXT_COLOR_INACTIVE = "TEXT_COLOR_INACTIVE";

        public static readonly string THUMB_COLOR = "THUMB_COLOR";

        public static readonly string THUMB_IMAGE = "THUMB_IMAGE";

        public static readonly string TRACKBAR_BACKGROUND = "TRACKBAR_BACKGROUND";

        public static readonly string TRACKBAR_HIGHLIGHT = "TRACKBAR_HIGHLIGHT";

        public static readonly string TRACKBAR_VISIBLE = "TRACKBAR_VISIBLE";

        public static readonly string TRACKBAR_WIDTH = "TRACKBAR_WIDTH";

        public static readonly string VISIBLE = "VISIBLE";

        public static readonly string WORK_AREA = "WORK_AREA";

        public static readonly string WORK_AREA_CUSTOM = "WORK_AREA_CUSTOM";
    }
}
