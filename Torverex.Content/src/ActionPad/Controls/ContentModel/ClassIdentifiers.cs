/*
 * Collects Page-prefixed class identifier strings; ApTextSettings ties each of its text property
 * descriptors to the Text entry.
 */
namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    internal sealed class ClassIdentifiers
    {
        public static readonly string Text = "Page:Text";
        public static readonly string ApPageInformation = "Page:ApPageInformation";
        public static readonly string ApRect = "Page:ApRect";
        public static readonly string ApSlider = "Page:ApSlider";
        public static readonly string ApTab = "Page:ApTab";
    }
}
