namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// How a background image fills its control; the names are written to the panel JSON. The order sets the underlying values, None being 0.
    /// </summary>
    public enum ApArrangementMode
    {
        None,
        Fit,
        Stretch,
        Tile
    }
}
