/*
 * Display content that holds a device count, set by callers, and renders it as a centered heading
 * and a centered count line.
 */
using A;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class DeviceCountPageContent : IDisplayContentProvider
    {
        private int deviceCount;

        public DeviceCountPageContent()
        {
        }

        public int DeviceCount
        {
            get => this.deviceCount;
            set => this.deviceCount = value;
        }

        public string ToDisplayText()
        {
            string str;
            // Zero and one each have their own fixed text. Any other value, including negatives,
            // is written as digits plus a suffix text: 3 gives "3" followed by that suffix.
            switch (this.DeviceCount)
            {
                case 0:
                    str = KAE.H(55434);
                    break;
                case 1:
                    str = KAE.H(55455);
                    break;
                default:
                    str = this.DeviceCount.ToString() + KAE.H(55472);
                    break;
            }
            return DisplayPage.Center(KAE.H(55489)) + KAE.H(3076) + DisplayPage.Center(str);
        }
    }
}
