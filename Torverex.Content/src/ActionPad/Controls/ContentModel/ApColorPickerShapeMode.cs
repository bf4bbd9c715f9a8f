namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Outline of a colour picker control. The order sets the underlying values, Rectangle being 0.
    /// </summary>
    public enum ApColorPickerShapeMode
    {
        Rectangle,
        RoundRectangle,
        Ellipse
    }
}
