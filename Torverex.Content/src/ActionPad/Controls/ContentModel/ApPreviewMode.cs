namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Which state of a control the editor previews. The order sets the underlying values, None being 0.
    /// </summary>
    public enum ApPreviewMode
    {
        None,
        Active,
        Inactive
    }
}
