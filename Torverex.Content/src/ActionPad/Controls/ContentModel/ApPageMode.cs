namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// How a page of an action pad is shown. The order sets the underlying values, Page being 0.
    /// </summary>
    public enum ApPageMode
    {
        Page,
        Popup
    }
}
