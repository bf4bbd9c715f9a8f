namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Texts of the content model (ApConstants); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ApConstants
    {
        public static readonly string BackgroundAttributeGroup = "Background Attribute Group";
    }
}
