namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Texts of the content model (ApContentResources); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ApContentResources
    {
        public static readonly string GridSettings = "Grid Settings";

        public static readonly string IFrame = "IFrame";

        public static readonly string Image = "Image";

        public static readonly string ImageAlignment = "Image Alignment";

        public static readonly string ItemReference = "Item Reference";

        public static readonly string Label = "Label";
    }
}
