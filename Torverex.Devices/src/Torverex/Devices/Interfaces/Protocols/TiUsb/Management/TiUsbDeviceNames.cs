namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Provides the type name and location prefixes of the units shown on the front panel's device pages
    /// </summary>
    public static class TiUsbDeviceNames
    {
        /// <summary>
        /// The type name of a USB unit.
        /// </summary>
        public const string UsbDeviceName = "USB DMX";

        /// <summary>
        /// The location shown for a USB unit; it has no network address.
        /// </summary>
        public const string UsbDeviceLocationPrefix = "USB";

        /// <summary>
        /// Put before the IP address of a network controller.
        /// </summary>
        public const string ENetDeviceLocationPrefix = "IP ";
    }
}
