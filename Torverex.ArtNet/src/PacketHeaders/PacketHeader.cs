/*
 * Byte-packed record of a timestamp, a descriptor and IP-header-style fields, whose total byte
 * size the static constructor computes once.
 */
using Torverex.Model.Dmx;
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace PacketHeaders
{
    /// <summary>
    /// Pack = 1 removes alignment padding, so the struct's size is just the sum of its field sizes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct PacketHeader
    {
        public static readonly int HeaderSize;
        public long Timestamp;
        public PacketDescriptors.PacketDescriptor Descriptor;
        public byte Version;
        public byte HeaderLength;
        public byte TypeOfService;
        public byte Flags;
        public byte Protocol;
        public byte TimeToLive;
        public Torverex.Devices.Net.InAddr SourceAddress;
        public Torverex.Devices.Net.InAddr DestinationAddress;
        public ushort Checksum;
        public byte Padding;
        /// <summary>
        /// The fixed buffer stores seven bytes inline and counts toward HeaderSize.
        /// </summary>
        public fixed byte Options[7];

        static PacketHeader()
        {
            // sizeof needs the unsafe context; it runs once, on first use of the type.
            HeaderSize = sizeof(PacketHeader);
        }
    }
}
