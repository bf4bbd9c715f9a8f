namespace Torverex.Content
{
    /// <summary>
    /// Localization of the ActionPad texts. No translation tables are shipped, so a text stands
    /// for itself.
    /// </summary>
    internal static class LocalizationExtensions
    {
        /// <summary>Returns the localized form of a text key.</summary>
        public static string Localize(this string text)
        {
            return text;
        }
    }
}
