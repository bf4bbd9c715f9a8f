namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    /// <summary>
    /// Which page number a page-information control reports. The order sets the underlying values, Current being 0.
    /// </summary>
    public enum ApPageInformationMode
    {
        Current,
        First,
        Previous,
        Next,
        Last
    }
}
