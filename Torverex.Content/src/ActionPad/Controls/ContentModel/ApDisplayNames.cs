namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Texts of the content model (ApDisplayNames); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ApDisplayNames
    {
        public static readonly string ImagePath = "Image Path";

        public static readonly string Url = "Url";
    }
}
