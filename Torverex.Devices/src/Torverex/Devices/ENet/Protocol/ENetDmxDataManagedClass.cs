using System.Threading;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A pooled <see cref="ENetDmxData"/> message. When the last reference is released, the
	/// message goes back to the <see cref="ENetDmxDataManager"/> that created it.
	/// </summary>
	internal sealed class ENetDmxDataManagedClass : IENet2ManagedMessage
	{
		private readonly ENetDmxDataManager _manager;
		private readonly ENetDmxData _message;
		private int _references;

		public ENetDmxDataManagedClass(ENetDmxDataManager manager, MessageLayer1ENet messageLayer1, MessageLayer2Dmx messageLayer2, byte[] dmxData1,
		                               byte[] dmxData2, uint frameKey1, uint frameKey2, ENetDmxDataFlags dataFlags, ENetDmxFrametypes frameType1,
		                               ENetDmxFrametypes frameType2, byte startByte1, byte startByte2, ushort srcUniverse1,
		                               ushort srcUniverse2, ushort destUniverse1, ushort destUniverse2, ushort frameLength1, ushort frameLength2,
		                               byte packetNumber, byte packetCount, uint frameNumber)
		{
			_manager = manager;
			_message = new ENetDmxData
			{
				MessageLayer1 = messageLayer1,
				MessageLayer2 = messageLayer2,
				DmxFrameNo = frameNumber,
				DmxFlags = dataFlags,
				DmxFrametype1 = frameType1,
				DmxFrametype2 = frameType2,
				FrameKey1 = frameKey1,
				FrameKey2 = frameKey2,
				DmxStartByte1 = startByte1,
				DmxStartByte2 = startByte2,
				SourceUniverse1 = srcUniverse1,
				SourceUniverse2 = srcUniverse2,
				DestinationUniverse1 = destUniverse1,
				DestinationUniverse2 = destUniverse2,
				FrameLen1 = frameLength1,
				FrameLen2 = frameLength2,
				NumPackets = packetCount,
				PacketNumber = packetNumber,
				DmxData1 = dmxData1,
				DmxData2 = dmxData2
			};
		}

		public IENet2Message ENet2Message
		{
			get { return _message; }
		}

		public void AddReference()
		{
			Interlocked.Increment(ref _references);
		}

		public void ReleaseReference()
		{
			if (Interlocked.Decrement(ref _references) == 0)
				_manager?.ReturnBuffer(this);
		}
	}
}
