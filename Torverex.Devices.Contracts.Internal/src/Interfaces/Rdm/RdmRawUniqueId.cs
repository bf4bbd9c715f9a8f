using System;
using System.Runtime.InteropServices;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Rdm
{
    /// <summary>
    /// The 6 byte wire form of an RDM unique id as it stands in RDM frames: the manufacturer id (2
    /// bytes) then the device id (4 bytes), each most significant byte first.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RdmRawUniqueId
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ManufacturerID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] DeviceID;

        /// <summary>
        /// Splits a 48 bit unique id value into its wire bytes; bits above the 48th are ignored.
        /// </summary>
        public RdmRawUniqueId(ulong value)
        {
            ManufacturerID = new[] { (byte)(value >> 40), (byte)(value >> 32) };
            DeviceID = new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public RdmRawUniqueId(RdmUniqueId id) : this(id.Value)
        {
        }
    }
}
