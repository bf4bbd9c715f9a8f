namespace Torverex.Devices.DeviceManagement
{
    /// <summary>
    /// Gives the text shown to the user for a localization key.
    /// </summary>
    internal static class Localizer
    {
        /// <summary>
        /// Returns the text for <paramref name="key"/>; no translations are installed, so this is the default text.
        /// </summary>
        /// <param name="key">The localization key.</param>
        /// <param name="defaultText">The text used when the key has no translation.</param>
        public static string Localize(string key, string defaultText)
        {
            return defaultText;
        }
    }
}
