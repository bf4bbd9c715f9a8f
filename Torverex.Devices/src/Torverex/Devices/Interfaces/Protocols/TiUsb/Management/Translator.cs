namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Translates the texts of the front panel's pages. No translation tables ship with the
    /// assembly, so a text is shown as written (English).
    /// </summary>
    internal static class Translator
    {
        /// <summary>
        /// Returns the translation of <paramref name="text"/>; the text itself when none is known.
        /// </summary>
        public static string Translate(string text)
        {
            return text;
        }
    }
}
