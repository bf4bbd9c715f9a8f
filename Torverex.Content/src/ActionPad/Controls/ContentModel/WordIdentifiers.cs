namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Texts of the content model (WordIdentifiers); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class WordIdentifiers
    {
        public static readonly string Background = "Background";

        public static readonly string BackgroundImage = "BackgroundImage";

        public static readonly string BackgroundImageHAlign = "BackgroundImageHAlign";

        public static readonly string BackgroundImageStyle = "BackgroundImageStyle";

        public static readonly string BackgroundImageVAlign = "BackgroundImageVAlign";

        public static readonly string Color = "Color";

        public static readonly string MaximumValue = "MaximumValue";

        public static readonly string MinimumValue = "MinimumValue";

        public static readonly string Orientation = "Orientation";

        public static readonly string PageIcon = "PageIcon";

        public static readonly string Position = "Position";

        public static readonly string Shape = "Shape";

        public static readonly string Size = "Size";

        public static readonly string StepValue = "StepValue";

        public static readonly string Text = "Text";

        public static readonly string ThumbColor = "ThumbColor";

        public static readonly string ThumbImage = "ThumbImage";

        public static readonly string TrackWidth = "TrackWidth";

        public static readonly string TrackbarBackground = "TrackbarBackground";

        public static readonly string TrackbarHighlight = "TrackbarHighlight";

        public static readonly string TrackbarVisible = "TrackbarVisible";

        public static readonly string Visible = "Visible";

        public static readonly string WorkArea = "WorkArea";
    }
}
