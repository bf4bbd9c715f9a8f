using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using NativeRecordLayouts;
using Interop.Structures;
using NativeHeaderLayouts;

namespace Torverex.StreamingAcn
{
    /// <summary>
    /// Fills the E1.31 packets on 015's layouts: data (<see cref="PackedHeader"/>, 126 bytes before
    /// the slots), universe discovery (<see cref="AcnPacket"/>, 120 bytes before the universe list)
    /// and synchronization (<see cref="NativeHeader"/>, 49 bytes). All numbers are big-endian.
    /// </summary>
    internal static unsafe class StreamingAcnPackets
    {
        public const int DataHeaderSize = 126;
        public const int DiscoveryHeaderSize = 120;
        public const int SyncPacketSize = 49;
        public const int MaxSlots = 512;
        public const int MaxUniversesPerDiscoveryPage = 512;

        /// <summary>
        /// The universe whose multicast group carries the discovery messages.
        /// </summary>
        public const ushort DiscoveryUniverse = 64214;

        private const ushort PreambleSize = 0x0010;
        private const uint VectorRootE131Data = 0x00000004;
        private const uint VectorRootE131Extended = 0x00000008;
        private const uint VectorE131DataPacket = 0x00000002;
        private const uint VectorE131ExtendedSynchronization = 0x00000001;
        private const uint VectorE131ExtendedDiscovery = 0x00000002;
        private const uint VectorUniverseDiscoveryUniverseList = 0x00000001;
        private const byte VectorDmpSetProperty = 0x02;
        private const byte DmpAddressAndDataType = 0xa1;

        /// <summary>
        /// "ASC-E1.17" padded with zeros to 12 bytes.
        /// </summary>
        private static readonly byte[] AcnPacketIdentifier = { 0x41, 0x53, 0x43, 0x2d, 0x45, 0x31, 0x2e, 0x31, 0x37, 0x00, 0x00, 0x00 };

        /// <summary>
        /// The multicast group of a universe, 239.255.high.low, in network byte order.
        /// </summary>
        public static uint MulticastAddress(int universe) => BitConverter.ToUInt32(new byte[] { 239, 255, (byte)(universe >> 8), (byte)universe }, 0);

        /// <summary>
        /// Writes a data packet and returns its length.
        /// </summary>
        public static int FillData(byte* buffer, Guid cid, string sourceName, byte priority, ushort syncAddress, byte sequence, ushort universe, byte startCode, byte* data, int slots)
        {
            slots = Math.Clamp(slots, 0, MaxSlots);
            var length = DataHeaderSize + slots;
            var header = (PackedHeader*)buffer;

            header->PreambleSize = Swap(PreambleSize);
            header->PostambleSize = 0;
            CopyIdentifier(header->AcnPacketIdentifier);
            header->RootFlagsAndLength = FlagsAndLength(length - 16);
            header->RootVector = Swap(VectorRootE131Data);
            WriteCid(&header->Cid, cid);

            header->FramingFlagsAndLength = FlagsAndLength(length - 38);
            header->FramingVector = Swap(VectorE131DataPacket);
            WriteName(header->SourceName, sourceName);
            header->Priority = priority;
            header->SynchronizationAddress = Swap(syncAddress);
            header->SequenceNumber = sequence;
            header->Options = 0;
            header->Universe = Swap(universe);

            header->DmpFlagsAndLength = FlagsAndLength(length - 115);
            header->DmpVector = VectorDmpSetProperty;
            header->AddressTypeAndDataType = DmpAddressAndDataType;
            header->FirstPropertyAddress = 0;
            header->AddressIncrement = Swap(1);
            header->PropertyValueCount = Swap((ushort)(slots + 1));
            header->PropertyValues[0] = startCode;

            if (slots > 0)
            {
                new ReadOnlySpan<byte>(data, slots).CopyTo(new Span<byte>(buffer + DataHeaderSize, slots));
            }
            return length;
        }

        /// <summary>
        /// Writes one page of the universe discovery message and returns its length.
        /// </summary>
        public static int FillDiscovery(byte* buffer, Guid cid, string sourceName, byte page, byte lastPage, IReadOnlyList<ushort> universes, int first, int count)
        {
            var length = DiscoveryHeaderSize + 2 * count;
            var packet = (AcnPacket*)buffer;

            packet->PreambleSize = Swap(PreambleSize);
            packet->PostambleSize = 0;
            CopyIdentifier(packet->AcnPacketIdentifier);
            packet->RootFlagsAndLength = FlagsAndLength(length - 16);
            packet->RootVector = Swap(VectorRootE131Extended);
            WriteCid(&packet->Cid, cid);

            packet->FramingFlagsAndLength = FlagsAndLength(length - 38);
            packet->FramingVector = Swap(VectorE131ExtendedDiscovery);
            WriteName(packet->SourceName, sourceName);
            packet->Reserved = 0;

            packet->DiscoveryFlagsAndLength = FlagsAndLength(length - 112);
            packet->DiscoveryVector = Swap(VectorUniverseDiscoveryUniverseList);
            packet->Page = page;
            packet->LastPage = lastPage;

            var list = (ushort*)(buffer + DiscoveryHeaderSize);
            for (var i = 0; i < count; i++)
            {
                list[i] = Swap(universes[first + i]);
            }
            return length;
        }

        /// <summary>
        /// Writes a synchronization packet and returns its length.
        /// </summary>
        public static int FillSync(byte* buffer, Guid cid, byte sequence, ushort syncAddress)
        {
            var packet = (NativeHeader*)buffer;

            packet->PreambleSize = Swap(PreambleSize);
            packet->PostambleSize = 0;
            CopyIdentifier(packet->AcnPacketIdentifier);
            packet->RootFlagsAndLength = FlagsAndLength(SyncPacketSize - 16);
            packet->RootVector = Swap(VectorRootE131Extended);
            WriteCid(&packet->Cid, cid);

            packet->FramingFlagsAndLength = FlagsAndLength(SyncPacketSize - 38);
            packet->FramingVector = Swap(VectorE131ExtendedSynchronization);
            packet->SequenceNumber = sequence;
            packet->SynchronizationAddress = Swap(syncAddress);
            packet->Reserved = 0;
            return SyncPacketSize;
        }

        private static ushort Swap(ushort value) => (ushort)IPAddress.HostToNetworkOrder((short)value);

        private static uint Swap(uint value) => (uint)IPAddress.HostToNetworkOrder((int)value);

        /// <summary>
        /// The flags nibble 0x7 and the 12-bit length of a PDU.
        /// </summary>
        private static ushort FlagsAndLength(int length) => Swap((ushort)(0x7000 | (length & 0x0fff)));

        private static void CopyIdentifier(byte* target) => AcnPacketIdentifier.AsSpan().CopyTo(new Span<byte>(target, AcnPacketIdentifier.Length));

        private static void WriteCid(Guid* target, Guid cid) => cid.TryWriteBytes(new Span<byte>(target, 16), true, out _);

        /// <summary>
        /// Writes the UTF-8 source name, zero-terminated, into the 64-byte field.
        /// </summary>
        private static void WriteName(byte* target, string name)
        {
            var field = new Span<byte>(target, 64);
            field.Clear();
            if (!string.IsNullOrEmpty(name))
            {
                var bytes = Encoding.UTF8.GetBytes(name);
                bytes.AsSpan(0, Math.Min(bytes.Length, 63)).CopyTo(field);
            }
        }
    }
}
