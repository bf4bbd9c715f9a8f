namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Whether a control text wraps onto several lines. The order sets the underlying values, SingleLine being 0.
    /// </summary>
    public enum ApLineFormatMode
    {
        SingleLine,
        MultiLine
    }
}
