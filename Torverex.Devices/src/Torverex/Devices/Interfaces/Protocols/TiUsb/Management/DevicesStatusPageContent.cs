/*
 * Display content that holds total, online and offline device counts, each set by callers through
 * a property, and renders them as four centered lines.
 */
using A;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class DevicesStatusPageContent : IDisplayContentProvider
    {
        private int devicesCount;
        private int devicesOnlineCount;
        private int devicesOfflineCount;

        public DevicesStatusPageContent()
        {
        }

        public int DevicesCount
        {
            get => this.devicesCount;
            set => this.devicesCount = value;
        }

        public int DevicesOnlineCount
        {
            get => this.devicesOnlineCount;
            set => this.devicesOnlineCount = value;
        }

        public int DevicesOfflineCount
        {
            get => this.devicesOfflineCount;
            set => this.devicesOfflineCount = value;
        }

        public string ToDisplayText()
        {
            // Each count is followed by its own label text before centering, and the four lines
            // are joined by one shared separator text. Center cuts any line longer than 20
            // characters.
            return DisplayPage.Center(KAE.H(52205)) + KAE.H(3076) + DisplayPage.Center(this.DevicesCount.ToString() + KAE.H(52242)) + KAE.H(3076) + DisplayPage.Center(this.DevicesOnlineCount.ToString() + KAE.H(52259)) + KAE.H(3076) + DisplayPage.Center(this.DevicesOfflineCount.ToString() + KAE.H(52276));
        }
    }
}
