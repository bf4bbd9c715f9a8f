/*
 * Contract for a configuration that raises property-change notifications, persists itself as XML
 * or to a file, and supplies a backup partner IP address.
 */
using System.IO;
using System.Net;
using Torverex.Base.Utils;

namespace Torverex.Devices.Configuration
{
    public interface ISympholightConfiguration : System.ComponentModel.INotifyPropertyChanged
    {
        bool AutomaticNodeReplacementModeOnStartup { get; set; }
        void SaveToXml(Stream xmlStream);
        string SaveToFile(IPathHelper pathHelper);
        IPAddress GetBackupPartnerAddress();
    }
}
