using System;
using System.Net;
using System.Net.NetworkInformation;

namespace SympholightCore.DaliSL
{
    /// <summary>
    /// Class to store settings of a DALI line.
    /// </summary>
    internal class DaliInterfaceData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DaliInterfaceData"/> class.
        /// </summary>
        /// <param name="systemDeviceId">Device unique hardware id.</param>
        public DaliInterfaceData(Guid systemDeviceId)
        {
            this.SystemDeviceId = systemDeviceId;

            // New instances start with these fixed versions and a /24 mask until other values are
            // assigned.
            this.SoftwareVersion = "1.0.106";
            this.HardwareVersion = "1.1.0";
            this.SubNetMask = IPAddress.Parse("255.255.255.0");
        }

        /// <summary>
        /// Gets unique system device id.
        /// </summary>
        public Guid SystemDeviceId { get; }

        /// <summary>
        /// The IP address.
        /// </summary>
        public IPAddress IpAddress;

        /// <summary>
        /// The associated sub net mask to define the DALI daLineIP range.
        /// </summary>
        public IPAddress SubNetMask;

        /// <summary>
        /// The MAC address.
        /// </summary>
        public PhysicalAddress MacAddress;

        public string DisplayName;

        /// <summary>
        /// The hardware version.
        /// </summary>
        public string HardwareVersion;

        /// <summary>
        /// The software version.
        /// </summary>
        public string SoftwareVersion;

        public void SetMacAddressFromUniqueHardwareId(Guid hardwareId)
        {
            var tempBytes = hardwareId.ToByteArray();
            var resultBytes = new byte[6];
            // The bound of six keeps the index at most 13, inside the sixteen bytes a Guid always
            // gives.
            for (var i = 0; i < 6 && i < tempBytes.Length; i++)
            {
                // Takes bytes 8 to 13 of the Guid's byte array, its last eight bytes being in
                // stored order, so a given device id always yields the same six-byte address.
                resultBytes[i] = tempBytes[i + 8];
            }

            this.MacAddress = new PhysicalAddress(resultBytes);
        }

        /// <summary>
        /// PhysicalAddress.ToString gives twelve hex digits without separators, for example
        /// "0A1B2C3D4E5F"; this yields "0a-1b-2c-3d-4e-5f". MacAddress must be set first or this
        /// throws.
        /// </summary>
        public string GetMacAsString()
        {
            var tempMacAddress = this.MacAddress.ToString();
            #pragma warning disable CA1308 // We know this is needed to match ids in server and device
            string result = string.Empty;
            result += tempMacAddress.Substring(0, 2) + "-";
            result += tempMacAddress.Substring(2, 2) + "-";
            result += tempMacAddress.Substring(4, 2) + "-";
            result += tempMacAddress.Substring(6, 2) + "-";
            result += tempMacAddress.Substring(8, 2) + "-";
            result += tempMacAddress.Substring(10, 2);
            // Lower case is kept because the comment beside the warning says ids are matched
            // between server and device in this form.
            return result.ToLowerInvariant();
            #pragma warning restore CA1308
        }
    }
}
