using System.Text;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// Encodings of the files uploaded to ENet devices.
    /// </summary>
    internal static class EncodingHelper
    {
        /// <summary>
        /// Encoding of a device configuration file: Western European code page 1252, as the other
        /// configuration adapters write config.ini (<see cref="SymplConfigurationAdapterGeneric.Western1252"/>).
        /// </summary>
        internal static readonly Encoding ToConfigurationFile = SymplConfigurationAdapterGeneric.Western1252;
    }
}
