namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Outline of a slider control. The order sets the underlying values, None being 0.
    /// </summary>
    public enum ApSliderShapeMode
    {
        None,
        Rectangular,
        RoundRectangular
    }
}
