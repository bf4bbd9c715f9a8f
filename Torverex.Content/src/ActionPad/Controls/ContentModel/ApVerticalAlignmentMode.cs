namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Vertical placement of a text or image inside a control; the names are written to the panel JSON. The order sets the underlying values, Top being 0.
    /// </summary>
    public enum ApVerticalAlignmentMode
    {
        Top,
        Center,
        Bottom
    }
}
