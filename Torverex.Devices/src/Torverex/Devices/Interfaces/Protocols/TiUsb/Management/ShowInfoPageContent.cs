/*
 * Display content that holds version info and a show name, rendered as a centered heading, the
 * centered version and the centered show name.
 */
using A;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class ShowInfoPageContent : IDisplayContentProvider
    {
        private string versionInfo;
        private string showName;

        public ShowInfoPageContent()
        {
        }

        public string VersionInfo
        {
            get => this.versionInfo;
            set => this.versionInfo = value;
        }

        public string ShowName
        {
            get => this.showName;
            set => this.showName = value;
        }

        public string ToDisplayText()
        {
            // Null values become empty centered lines. The third line is joined with a different
            // separator text than the second.
            return DisplayPage.Center(KAE.H(52850)) + KAE.H(3076) + DisplayPage.Center(this.VersionInfo ?? string.Empty) + KAE.H(52881) + DisplayPage.Center(this.ShowName ?? string.Empty);
        }
    }
}
