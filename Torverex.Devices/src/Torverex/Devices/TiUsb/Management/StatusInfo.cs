namespace Torverex.Devices.TiUsb.Management
{
    /// <summary>
    /// Implements the status info about the number of devices.
    /// </summary>
    internal sealed class DevicesStatusInfo : IDisplayInfo
    {
        /// <summary>
        /// Store the number of devices.
        /// </summary>
        private int _devicesCount;

        /// <summary>
        /// Store the number of online devices.
        /// </summary>
        private int _devicesOnlineCount;

        /// <summary>
        /// Store the number of offline devices.
        /// </summary>
        private int _devicesOfflineCount;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DevicesStatusInfo()
        {
        }

        /// <summary>
        /// Devices count.
        /// </summary>
        public int DevicesCount
        {
            get { return _devicesCount; }
            set { _devicesCount = value; }
        }

        /// <summary>
        /// Online devices count.
        /// </summary>
        public int DevicesOnlineCount
        {
            get { return _devicesOnlineCount; }
            set { _devicesOnlineCount = value; }
        }

        /// <summary>
        /// Offline devices count.
        /// </summary>
        public int DevicesOfflineCount
        {
            get { return _devicesOfflineCount; }
            set { _devicesOfflineCount = value; }
        }

        public string ToDisplayText()
        {
            // Each part is centred and cut to 20 characters; for example, "3 total" gets 6 leading
            // spaces.
            return DisplayPage.PadAndTruncate("Devices") + ":" + DisplayPage.PadAndTruncate(DevicesCount + " total") + ":" + DisplayPage.PadAndTruncate(DevicesOnlineCount + " online") + ":" + DisplayPage.PadAndTruncate(DevicesOfflineCount + " offline");
        }
    }

    /// <summary>
    /// Implements the status info about the version and the show.
    /// </summary>
    internal sealed class ShowInfo : IDisplayInfo
    {
        /// <summary>
        /// Store the version info.
        /// </summary>
        private string _versionInfo;

        /// <summary>
        /// Store the show name.
        /// </summary>
        private string _showName;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShowInfo()
        {
        }

        /// <summary>
        /// Version info.
        /// </summary>
        public string VersionInfo
        {
            get { return _versionInfo; }
            set { _versionInfo = value; }
        }

        /// <summary>
        /// Show name.
        /// </summary>
        public string ShowName
        {
            get { return _showName; }
            set { _showName = value; }
        }

        public string ToDisplayText()
        {
            // Null version or show name shows as blank rather than being dropped, so the field
            // count stays fixed.
            return DisplayPage.PadAndTruncate("Show") + ":" + DisplayPage.PadAndTruncate(VersionInfo ?? string.Empty) + ":" + DisplayPage.PadAndTruncate(ShowName ?? string.Empty);
        }
    }
}
