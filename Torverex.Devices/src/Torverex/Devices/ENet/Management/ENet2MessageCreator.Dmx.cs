using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The DMX and ePix data messages of the legacy ENet devices (layer 1
    /// <see cref="MessageLayer1ENet.Dmx"/>). They come from the pools of
    /// <see cref="ENetDmxDataManager"/> and <see cref="ENetEpixDataManager"/>: a message goes back
    /// to its pool when its last reference is released.
    /// </summary>
    public static partial class ENet2MessageCreator
    {
        #region Legacy DMX Data

        private static readonly ENetDmxDataManager _dmxDataManager = new ENetDmxDataManager();
        private static readonly ENetEpixDataManager _epixDataManager = new ENetEpixDataManager();

        internal static IENet2ManagedMessage CreateENetDmxData(byte[] dmxData1, byte[] dmxData2, uint frameKey1, uint frameKey2, ENetDmxDataFlags dataFlags,
            ENetDmxFrametypes frameType1, ENetDmxFrametypes frameType2, byte startByte1, byte startByte2, ushort srcUniverse1, ushort srcUniverse2,
            ushort destUniverse1, ushort destUniverse2, ushort frameLength1, ushort frameLength2, byte packetNumber, byte packetCount, uint frameNumber)
        {
            return _dmxDataManager.GetBuffer(MessageLayer1ENet.Dmx, MessageLayer2Dmx.Dmx, dmxData1, dmxData2, frameKey1, frameKey2, dataFlags,
                frameType1, frameType2, startByte1, startByte2, srcUniverse1, srcUniverse2, destUniverse1, destUniverse2, frameLength1, frameLength2,
                packetNumber, packetCount, frameNumber);
        }

        internal static IENet2ManagedMessage CreateENetEpixData(byte[] epixData, ushort dataLength, ushort totalDataLength, ushort dataOffset, uint frameKey,
            ENetDmxDataFlags dataFlags, ushort srcUniverse, byte dstUniverse, byte startByte, ENetDmxFrametypes frameType, uint frameNumber)
        {
            return _epixDataManager.GetBuffer(MessageLayer1ENet.Dmx, MessageLayer2Dmx.Epix, epixData, dataLength, totalDataLength, dataOffset, frameKey,
                dataFlags, srcUniverse, dstUniverse, startByte, frameType, frameNumber);
        }

        /// <summary>
        /// The sync that makes a legacy device put out the frame <paramref name="frameId"/>.
        /// </summary>
        internal static ENetDmxSync CreateENetDmxSync(uint frameId)
        {
            return new ENetDmxSync
            {
                FrameId = frameId
            };
        }

        #endregion
    }
}
