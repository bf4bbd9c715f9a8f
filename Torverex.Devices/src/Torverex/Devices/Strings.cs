namespace Torverex.Devices
{
    /// <summary>
    /// Stand-in for the hidden-string table whose resource is not in the repository. It decodes
    /// nothing: each key gives the placeholder "str_" + key, the same key always the same
    /// placeholder.
    /// </summary>
    internal static partial class Strings
    {
        internal static string Get(int key)
        {
            return "str_" + key;
        }

        private static global::System.Resources.ResourceManager s_resourceManager;

        /// <summary>
        /// The readable texts of Strings.resx.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager =>
            s_resourceManager ??= new global::System.Resources.ResourceManager("Torverex.Devices.Strings", typeof(Strings).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string BaudRate => ResourceManager.GetString("BaudRate", Culture);

        internal static string DmxBreakLength => ResourceManager.GetString("DmxBreakLength", Culture);

        internal static string DmxFrameDelayTime => ResourceManager.GetString("DmxFrameDelayTime", Culture);

        internal static string DmxMabLength => ResourceManager.GetString("DmxMabLength", Culture);

        internal static string FormatException1 => ResourceManager.GetString("FormatException1", Culture);

        internal static string FormatException2 => ResourceManager.GetString("FormatException2", Culture);

        internal static string InternalError => ResourceManager.GetString("InternalError", Culture);

        internal static string InvalidOperationExceptionManufacturerPidAsBroadcast => ResourceManager.GetString("InvalidOperationExceptionManufacturerPidAsBroadcast", Culture);

        internal static string OfflineBehavior => ResourceManager.GetString("OfflineBehavior", Culture);

        internal static string OfflineImageHash => ResourceManager.GetString("OfflineImageHash", Culture);

        internal static string RdmBreakLength => ResourceManager.GetString("RdmBreakLength", Culture);

        internal static string RdmDelayTime => ResourceManager.GetString("RdmDelayTime", Culture);

        internal static string StartupBehavior => ResourceManager.GetString("StartupBehavior", Culture);

        internal static string StatusReDiscoveryTime => ResourceManager.GetString("StatusReDiscoveryTime", Culture);

        internal static string Temperature_Unit => ResourceManager.GetString("Temperature_Unit", Culture);
    }
}
