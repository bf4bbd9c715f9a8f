namespace Torverex.Devices
{
    /// <summary>
    /// Names of device configuration properties that several device classes share.
    /// </summary>
    internal static class PropertyNames
    {
        /// <summary>
        /// The name a live device reports for itself.
        /// </summary>
        internal const string LiveName = "LiveName";
    }
}
