using System.Linq;
using A;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    public class ENetDmxDataManagerTests
    {
        private static ENetDmxDataManagedClass GetUniverse(ENetDmxDataManager manager, byte[] universe, ushort destination, uint frameNumber)
        {
            return manager.GetBuffer(MessageLayer1ENet.Dmx, MessageLayer2Dmx.Dmx, universe, null, 0x11223344, 0,
                ENetDmxDataFlags.Standard, ENetDmxFrametypes.Raw, ENetDmxFrametypes.None, 0, 0, 3, 0, destination, 0,
                (ushort)universe.Length, 0, 0, 1, frameNumber);
        }

        [Fact]
        public void UniverseDatagramDecodesToTheSentValues()
        {
            byte[] universe = Enumerable.Range(0, 512).Select(i => (byte)(i * 7)).ToArray();
            IENet2ManagedMessage managed = ENet2MessageCreator.CreateENetDmxData(universe, null, 0x11223344, 0,
                ENetDmxDataFlags.Standard, ENetDmxFrametypes.Raw, ENetDmxFrametypes.None, 0, 0, 3, 0, 2, 0, 512, 0, 0, 1, 77);

            byte[] datagram = ((ENet2Message)managed.ENet2Message).ToByteArray();
            ENetDmxData decoded = Assert.IsType<ENetDmxData>(ENet2MessageParser.Parse(datagram, datagram.Length));

            Assert.Equal(77u, decoded.DmxFrameNo);
            Assert.Equal(ENetDmxFrametypes.Raw, decoded.DmxFrametype1);
            Assert.Equal(ENetDmxFrametypes.None, decoded.DmxFrametype2);
            Assert.Equal(0x11223344u, decoded.FrameKey1);
            Assert.Equal((ushort)3, decoded.SourceUniverse1);
            Assert.Equal((ushort)2, decoded.DestinationUniverse1);
            Assert.Equal((ushort)512, decoded.FrameLen1);
            Assert.Equal((byte)1, decoded.NumPackets);
            Assert.Equal(universe, decoded.DmxData1);
            Assert.Empty(decoded.DmxData2);
        }

        [Fact]
        public void ReleasedBufferIsHandedOutAgainWithNewContents()
        {
            ENetDmxDataManager manager = new ENetDmxDataManager();
            ENetDmxDataManagedClass first = GetUniverse(manager, new byte[] { 1, 2, 3 }, 0, 1);
            first.AddReference();
            first.AddReference();
            first.ReleaseReference();

            // Still referenced: the pool is empty, so a new buffer is made.
            ENetDmxDataManagedClass second = GetUniverse(manager, new byte[] { 4 }, 1, 2);
            Assert.NotSame(first, second);

            first.ReleaseReference();
            ENetDmxDataManagedClass third = GetUniverse(manager, new byte[] { 9, 9 }, 5, 3);
            Assert.Same(first, third);
            ENetDmxData message = (ENetDmxData)third.ENet2Message;
            Assert.Equal(3u, message.DmxFrameNo);
            Assert.Equal((ushort)5, message.DestinationUniverse1);
            Assert.Equal(new byte[] { 9, 9 }, message.DmxData1);
        }
    }
}
