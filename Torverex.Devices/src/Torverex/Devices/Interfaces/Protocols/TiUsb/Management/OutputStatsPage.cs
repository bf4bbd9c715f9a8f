/*
 * Renders a four-line show-output page: a centred title, then left-indented lines for the endpoint
 * count and the output and preview rates. The rates are formatted to one decimal place, so 29.97
 * shows as "30.0 fps".
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class OutputStatsPage : IDisplayContentProvider
    {
        public int EndpointsCount { get; set; }

        public float OutputFps { get; set; }

        public float PreviewFps { get; set; }

        public string ToDisplayText()
        {
            return DisplayPage.CenterText("* Show Output *") + "\r\n" +
                   string.Format("  Devices: {0}", EndpointsCount) + "\r\n" +
                   string.Format("   Output: {0:0.0} fps", OutputFps) + "\r\n" +
                   string.Format("  Preview: {0:0.0} fps", PreviewFps);
        }
    }
}
