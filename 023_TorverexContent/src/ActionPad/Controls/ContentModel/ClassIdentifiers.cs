namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal sealed class ClassIdentifiers
    {
        /// <summary>
        /// Must equal the identifier passed to the Text ContentClass.
        /// </summary>
        public static readonly string Text = "Page:Text";
    }
}
