namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts shared by the content class descriptions; each value is worded plainly from its name.
    /// </summary>
    public static class ContentDescriptionHelper
    {
        /// <summary>Description shared by content classes.</summary>
        public static readonly string ContentClass = "Content class";

        /// <summary>Name of a colours property.</summary>
        public static readonly string Colors = "Colors";
    }
}
