/*
 * Display content that holds an endpoint count and output and preview frame rates, rendered as a
 * centered heading followed by three formatted lines.
 */
using A;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class OutputPageContent : IDisplayContentProvider
    {
        private int endpointsCount;
        private float outputFps;
        private float previewFps;

        public OutputPageContent()
        {
        }

        public int EndpointsCount
        {
            get => this.endpointsCount;
            set => this.endpointsCount = value;
        }

        public float OutputFps
        {
            get => this.outputFps;
            set => this.outputFps = value;
        }

        public float PreviewFps
        {
            get => this.previewFps;
            set => this.previewFps = value;
        }

        public string ToDisplayText()
        {
            // Only the heading passes through Center, so the three formatted lines are neither
            // padded nor cut to 20 characters. The float rates are formatted with the current
            // culture.
            return DisplayPage.Center(KAE.H(52700)) + KAE.H(3076) + string.Format(KAE.H(52731), (object)this.EndpointsCount) + KAE.H(3076) + string.Format(KAE.H(52760), (object)this.OutputFps) + KAE.H(3076) + string.Format(KAE.H(52805), (object)this.PreviewFps);
        }
    }
}
