using System;
using System.IO;
using System.Linq;
using Torverex.Contracts.Internal;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;


namespace SympholightCore.Controllers.Platform
{
    /// <summary>
    /// This structure allows the CPU board user area to be read as a
    /// packed structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal sealed class SymplCoreConfiguration
    {
        /// <summary>
        /// Packs four ASCII characters into one int, first character in the low byte, so on a
        /// little-endian read the magic appears in memory in the order written.
        /// </summary>
        public const int SymplConfigMagic = 'E' | ('c' << 8) | ('u' << 16) | ('e' << 24);
        /// <summary>
        /// Holds SymplConfigMagic when the block has been written in this layout; compare against
        /// it before trusting the fields that follow.
        /// </summary>
        public int Magic;
        /// <summary>
        /// DHCP/Fixed IP address.
        /// </summary>
        public int LastValidIpAddress1;
        /// <summary>
        /// DHCP/Fixed Netmask.
        /// </summary>
        public int LastValidNetmask1;
        /// <summary>
        /// CAN IP Address.
        /// </summary>
        public int LastValidIpAddress2;
        /// <summary>
        /// CAN Netmask.
        /// </summary>
        public int LastValidNetmask2;
        public uint Flags;
        public uint BootStatus;
        /// <summary>
        /// The recorded version of the software that last ran on
        /// this device.
        /// </summary>
        public ushort SoftwareBuildVersion;
        /// <summary>
        /// Minor comes before major, so the two bytes sit in the reverse order of how a version is
        /// usually written.
        /// </summary>
        public byte SoftwareMinorVersion;
        public byte SoftwareMajorVersion;
        /// <summary>
        /// Must be set to this magic value to reset persistent data.
        /// </summary>
        public int ResetUserDataMagic;
        public uint DeviceMinutes;
        public uint DeviceDutyMinutes;
        /// <summary>
        /// Pack = 1 keeps every field at its declared offset with no padding; reordering fields or
        /// changing a type moves all later offsets.
        /// </summary>
        public ushort PowerCycles;
    }

    [Serializable]
    [XmlRoot("NetworkConfiguration")]
    public sealed class SymplCoreNetworkConfiguration
    {
        public NetworkPortConfiguration Configuration;

        /// <summary>
        /// Dot notation for the IP address.
        /// </summary>
        public string IpAddress;

        /// <summary>
        /// Dot notation for subnet mask.
        /// </summary>
        public string SubnetMask;

        /// <summary>
        /// Dot notation for the gateway.
        /// </summary>
        public string Gateway;

        #region Static Methods
        /// <summary>
        /// Read our XML class from an already opened stream.
        /// </summary>
        /// <param name="xmlStream"></param>
        /// <returns></returns>
        public static SymplCoreNetworkConfiguration FromXml(Stream xmlStream)
        {
            var serializer = new XmlSerializer(typeof(SymplCoreNetworkConfiguration));
            // CheckCharacters is off, so characters invalid in XML are accepted rather than
            // raising an error during reading.
            using (var reader = XmlReader.Create(xmlStream, new XmlReaderSettings
            {
                CheckCharacters = false,

            }))
            {
                // The reader is disposed on return, but the caller's stream is left open.
                return (SymplCoreNetworkConfiguration)(serializer.Deserialize(reader));
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Save to an existing stream (open for writing)
        /// </summary>
        /// <param name="xmlStream"></param>
        public void SaveToXml(Stream xmlStream)
        {
            var serializer = new XmlSerializer(typeof(SymplCoreNetworkConfiguration));
            serializer.Serialize(xmlStream, this);
        }
        #endregion
    }
}
