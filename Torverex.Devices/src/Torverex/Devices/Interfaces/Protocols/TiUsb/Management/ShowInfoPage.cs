/*
 * Renders a centred title, the version text, a blank line and the show name. A null version or
 * name becomes an empty string, which CenterText turns into a line of ten spaces.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class ShowInfoPage : IDisplayContentProvider
    {
        public string VersionInfo { get; set; }
        
        public string ShowName { get; set; }
        
        public string ToDisplayText()
        {
            return DisplayPage.CenterText("* Sympholight *") + "\r\n" +
                   DisplayPage.CenterText(VersionInfo ?? string.Empty) + "\r\n\r\n" +
                   DisplayPage.CenterText(ShowName ?? string.Empty);
        }
    }
}
