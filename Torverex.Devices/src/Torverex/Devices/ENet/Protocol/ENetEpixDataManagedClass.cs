using System.Threading;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// A pooled <see cref="ENetEpixData"/> message. When the last reference is released, the
	/// message goes back to the <see cref="ENetEpixDataManager"/> that created it.
	/// </summary>
	internal sealed class ENetEpixDataManagedClass : IENet2ManagedMessage
	{
		private readonly ENetEpixDataManager _manager;
		private readonly ENetEpixData _message;
		private int _references;

		public ENetEpixDataManagedClass(ENetEpixDataManager manager, MessageLayer1ENet messageLayer1, MessageLayer2Dmx messageLayer2, byte[] epixData, ushort dataLength,
		                                ushort totalDataLength, ushort dataOffset, uint frameKey, ENetDmxDataFlags dataFlags, ushort srcUniverse, byte dstUniverse, byte startByte,
		                                ENetDmxFrametypes frameType, uint frameNumber)
		{
			_manager = manager;
			_message = new ENetEpixData
			{
				MessageLayer1 = messageLayer1,
				MessageLayer2 = messageLayer2,
				DmxFrameNo = frameNumber,
				EpixFlags = dataFlags,
				EpixFrametype = frameType,
				FrameKey = frameKey,
				EpixStartByte = startByte,
				SourceUniverse = srcUniverse,
				DestinationUniverse = dstUniverse,
				Offset = dataOffset,
				FrameLen = dataLength,
				TotalLen = totalDataLength,
				EpixData = epixData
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
