namespace Torverex.Scripting.Compatibility.Api
{
    /// <summary>
    /// Identifiers of the ActionPad control properties, shared by the content model and scripts.
    /// </summary>
    public static class PropertyIdentifiers
    {
        /// <summary>
        /// Identifier of the ActionPad root property.
        /// </summary>
        public const string AP_ROOT = "ApRoot";

        /// <summary>
        /// Identifier of the background property.
        /// </summary>
        public const string BACKGROUND = "Background";

        /// <summary>
        /// Identifier of the background image property.
        /// </summary>
        public const string BACKGROUND_IMAGE = "BackgroundImage";

        /// <summary>
        /// Identifier of the background image horizontal alignment property.
        /// </summary>
        public const string BACKGROUND_IMAGE_HALIGN = "BackgroundImageHAlign";

        /// <summary>
        /// Identifier of the background image style property.
        /// </summary>
        public const string BACKGROUND_IMAGE_STYLE = "BackgroundImageStyle";

        /// <summary>
        /// Identifier of the background image vertical alignment property.
        /// </summary>
        public const string BACKGROUND_IMAGE_VALIGN = "BackgroundImageVAlign";

        /// <summary>
        /// Identifier of the child items property.
        /// </summary>
        public const string CHILD_ITEMS = "ChildItems";

        /// <summary>
        /// Identifier of the fader value property.
        /// </summary>
        public const string FADER_VALUE = "FaderValue";

        /// <summary>
        /// Identifier of the image property.
        /// </summary>
        public const string IMAGE = "Image";

        /// <summary>
        /// Identifier of the max value property.
        /// </summary>
        public const string MAX_VALUE = "MaxValue";

        /// <summary>
        /// Identifier of the min value property.
        /// </summary>
        public const string MIN_VALUE = "MinValue";

        /// <summary>
        /// Identifier of the orientation property.
        /// </summary>
        public const string ORIENTATION = "Orientation";

        /// <summary>
        /// Identifier of the page background color active property.
        /// </summary>
        public const string PAGE_BACKGROUND_COLOR_ACTIVE = "PageBackgroundColorActive";

        /// <summary>
        /// Identifier of the page background color hover property.
        /// </summary>
        public const string PAGE_BACKGROUND_COLOR_HOVER = "PageBackgroundColorHover";

        /// <summary>
        /// Identifier of the page background color inactive property.
        /// </summary>
        public const string PAGE_BACKGROUND_COLOR_INACTIVE = "PageBackgroundColorInactive";

        /// <summary>
        /// Identifier of the page icon property.
        /// </summary>
        public const string PAGE_ICON = "PageIcon";

        /// <summary>
        /// Identifier of the page index property.
        /// </summary>
        public const string PAGE_INDEX = "PageIndex";

        /// <summary>
        /// Identifier of the position property.
        /// </summary>
        public const string POSITION = "Position";

        /// <summary>
        /// Identifier of the shape property.
        /// </summary>
        public const string SHAPE = "Shape";

        /// <summary>
        /// Identifier of the size property.
        /// </summary>
        public const string SIZE = "Size";

        /// <summary>
        /// Identifier of the step value property.
        /// </summary>
        public const string STEP_VALUE = "StepValue";

        /// <summary>
        /// Identifier of the text property.
        /// </summary>
        public const string TEXT = "Text";

        /// <summary>
        /// Identifier of the text color property.
        /// </summary>
        public const string TEXT_COLOR = "TextColor";

        /// <summary>
        /// Identifier of the text color hover property.
        /// </summary>
        public const string TEXT_COLOR_HOVER = "TextColorHover";

        /// <summary>
        /// Identifier of the text color inactive property.
        /// </summary>
        public const string TEXT_COLOR_INACTIVE = "TextColorInactive";

        /// <summary>
        /// Identifier of the thumb color property.
        /// </summary>
        public const string THUMB_COLOR = "ThumbColor";

        /// <summary>
        /// Identifier of the thumb image property.
        /// </summary>
        public const string THUMB_IMAGE = "ThumbImage";

        /// <summary>
        /// Identifier of the trackbar background property.
        /// </summary>
        public const string TRACKBAR_BACKGROUND = "TrackbarBackground";

        /// <summary>
        /// Identifier of the trackbar highlight property.
        /// </summary>
        public const string TRACKBAR_HIGHLIGHT = "TrackbarHighlight";

        /// <summary>
        /// Identifier of the trackbar visible property.
        /// </summary>
        public const string TRACKBAR_VISIBLE = "TrackbarVisible";

        /// <summary>
        /// Identifier of the trackbar width property.
        /// </summary>
        public const string TRACKBAR_WIDTH = "TrackbarWidth";

        /// <summary>
        /// Identifier of the visible property.
        /// </summary>
        public const string VISIBLE = "Visible";

        /// <summary>
        /// Identifier of the work area property.
        /// </summary>
        public const string WORK_AREA = "WorkArea";

        /// <summary>
        /// Identifier of the work area custom property.
        /// </summary>
        public const string WORK_AREA_CUSTOM = "WorkAreaCustom";
    }
}
