namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Texts of the content model (ApCategories); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ApCategories
    {
        public static readonly string BackgroundImage = "Background Image";
    }
}
