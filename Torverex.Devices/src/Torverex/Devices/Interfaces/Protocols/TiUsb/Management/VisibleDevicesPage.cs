/*
 * Renders a centred title and count line, choosing "No devices" for 0, "1 device" for 1 and, for
 * example, "4 devices" otherwise.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class VisibleDevicesPage : IDisplayContentProvider
    {
        public int DeviceCount { get; set; }

        public string ToDisplayText()
        {
            var str = DeviceCount == 0 ? "No devices" : DeviceCount == 1 ? "1 device" : DeviceCount + " devices";
            return DisplayPage.CenterText("* Visible Devices *") + "\r\n" +
                   DisplayPage.CenterText(str);
        }
    }
}
