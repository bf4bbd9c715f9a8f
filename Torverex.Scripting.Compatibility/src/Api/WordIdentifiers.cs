namespace Torverex.Scripting.Compatibility.Api
{
    /// <summary>
    /// Words shown for the ActionPad control properties (property descriptions).
    /// </summary>
    public static class WordIdentifiers
    {
        /// <summary>
        /// The word for "background".
        /// </summary>
        public const string Background = "Background";

        /// <summary>
        /// The word for "background image".
        /// </summary>
        public const string BackgroundImage = "Background image";

        /// <summary>
        /// The word for "background image horizontal alignment".
        /// </summary>
        public const string BackgroundImageHAlign = "Background image horizontal alignment";

        /// <summary>
        /// The word for "background image style".
        /// </summary>
        public const string BackgroundImageStyle = "Background image style";

        /// <summary>
        /// The word for "background image vertical alignment".
        /// </summary>
        public const string BackgroundImageVAlign = "Background image vertical alignment";

        /// <summary>
        /// The word for "color".
        /// </summary>
        public const string Color = "Color";

        /// <summary>
        /// The word for "maximum value".
        /// </summary>
        public const string MaximumValue = "Maximum value";

        /// <summary>
        /// The word for "minimum value".
        /// </summary>
        public const string MinimumValue = "Minimum value";

        /// <summary>
        /// The word for "orientation".
        /// </summary>
        public const string Orientation = "Orientation";

        /// <summary>
        /// The word for "page icon".
        /// </summary>
        public const string PageIcon = "Page icon";

        /// <summary>
        /// The word for "position".
        /// </summary>
        public const string Position = "Position";

        /// <summary>
        /// The word for "shape".
        /// </summary>
        public const string Shape = "Shape";

        /// <summary>
        /// The word for "size".
        /// </summary>
        public const string Size = "Size";

        /// <summary>
        /// The word for "step value".
        /// </summary>
        public const string StepValue = "Step value";

        /// <summary>
        /// The word for "text".
        /// </summary>
        public const string Text = "Text";

        /// <summary>
        /// The word for "thumb color".
        /// </summary>
        public const string ThumbColor = "Thumb color";

        /// <summary>
        /// The word for "thumb image".
        /// </summary>
        public const string ThumbImage = "Thumb image";

        /// <summary>
        /// The word for "track width".
        /// </summary>
        public const string TrackWidth = "Track width";

        /// <summary>
        /// The word for "trackbar background".
        /// </summary>
        public const string TrackbarBackground = "Trackbar background";

        /// <summary>
        /// The word for "trackbar highlight".
        /// </summary>
        public const string TrackbarHighlight = "Trackbar highlight";

        /// <summary>
        /// The word for "trackbar visible".
        /// </summary>
        public const string TrackbarVisible = "Trackbar visible";

        /// <summary>
        /// The word for "visible".
        /// </summary>
        public const string Visible = "Visible";

        /// <summary>
        /// The word for "work area".
        /// </summary>
        public const string WorkArea = "Work area";
    }
}
