/*
 * Supplies a four-line device manager page: a title, then the total, online and offline device
 * counts, each centred by DisplayPage.CenterText.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DevicesOverviewPage : IDisplayContentProvider
    {
        public int DevicesCount { get; set; }

        public int DevicesOnlineCount { get; set; }
        
        public int DevicesOfflineCount { get; set; }

        public string ToDisplayText()
        {
            // Example: with 3 devices, "3 Devices" is 9 characters, so it gets (20 − 9) / 2 = 5
            // leading spaces.
            return DisplayPage.CenterText("* Device Manager *") + "\r\n" +
                   DisplayPage.CenterText(DevicesCount + " Devices") + "\r\n" +
                   DisplayPage.CenterText(DevicesOnlineCount + " Online ") + "\r\n" +
                   DisplayPage.CenterText(DevicesOfflineCount + " Offline");
        }
    }
}
