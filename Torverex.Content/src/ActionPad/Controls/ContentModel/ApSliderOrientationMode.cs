namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Direction in which a slider moves. The order sets the underlying values, Horizontal being 0.
    /// </summary>
    public enum ApSliderOrientationMode
    {
        Horizontal,
        Vertical
    }
}
