namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Horizontal placement of a text or image inside a control; the names are written to the panel JSON. The order sets the underlying values, Left being 0.
    /// </summary>
    public enum ApHorizontalAlignmentMode
    {
        Left,
        Center,
        Right
    }
}
