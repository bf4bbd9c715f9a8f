/*
 * Renders a centred title and count line, using "No instances" for 0, "1 Sympholight" for 1 and,
 * for example, "3 Sympholights" otherwise.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class VisibleSympholightsPage : IDisplayContentProvider
    {
        public int InstanceCount { get; set; }

        public string ToDisplayText()
        {
            var str = InstanceCount == 0 ? "No instances" : InstanceCount == 1 ? "1 Sympholight" : InstanceCount + " Sympholights";
            return DisplayPage.CenterText("* Vis. Sympholight *") + "\r\n" +
                   DisplayPage.CenterText(str);
        }
    }
}
