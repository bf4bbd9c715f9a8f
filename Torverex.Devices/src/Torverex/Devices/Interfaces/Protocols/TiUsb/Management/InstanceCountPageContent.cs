/*
 * Builds the text for a display page that reports how many instances exist. The page has a
 * centered heading and a centered count line. The count is set from outside through InstanceCount
 * and is read only when ToDisplayText runs.
 */
using A;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class InstanceCountPageContent : IDisplayContentProvider
    {
        private int instanceCount;

        public InstanceCountPageContent()
        {
        }

        public int InstanceCount
        {
            get => this.instanceCount;
            set => this.instanceCount = value;
        }

        public string ToDisplayText()
        {
            string str;
            // Zero and one get their own wording; every other value prints the number followed by
            // a suffix.
            switch (this.InstanceCount)
            {
                case 0:
                    str = KAE.H(55528);
                    break;
                case 1:
                    str = KAE.H(55553);
                    break;
                default:
                    str = this.InstanceCount.ToString() + KAE.H(55580);
                    break;
            }
            // The heading and the count line are centered separately and joined by a fixed string,
            // so each part is centered on its own.
            return DisplayPage.Center(KAE.H(55607)) + KAE.H(3076) + DisplayPage.Center(str);
        }
    }
}
