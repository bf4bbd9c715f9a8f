/*
 * Pools ENetDmxDataManagedClass objects so DMX data messages can be reused rather than created per
 * frame. GetBuffer takes a queued object when one exists and overwrites the listed fields of its
 * ENetDmxData message with the arguments. When the queue is empty it constructs a new object that
 * is handed this manager. ReturnBuffer queues an object for the next GetBuffer. The queue is
 * touched only under _lockObject, so getting and returning may happen on different threads. The
 * pool has no size limit and grows only through returns.
 */
using System.Collections.Generic;
using Torverex.Devices.ENet.Protocol;
namespace Torverex.Devices.ENet.Management
{
	internal sealed class ENetDmxDataManager
	{
		private readonly object _lockObject = new object();
		private readonly Queue<ENetDmxDataManagedClass> _buffers = new Queue<ENetDmxDataManagedClass>();
		public ENetDmxDataManagedClass GetBuffer(MessageLayer1ENet messageLayer1, MessageLayer2Dmx messageLayer2, byte[] dmxData1,
												 byte[] dmxData2, uint frameKey1, uint frameKey2, ENetDmxDataFlags dataFlags, ENetDmxFrametypes frameType1,
		                                         ENetDmxFrametypes frameType2, byte startByte1, byte startByte2, ushort srcUniverse1,
		                                         ushort srcUniverse2, ushort destUniverse1, ushort destUniverse2, ushort frameLength1, ushort frameLength2,
		                                         byte packetNumber, byte packetCount, uint frameNumber)
		{
			ENetDmxDataManagedClass buffer = null;
			lock (_lockObject)
			{
				if (_buffers.Count > 0)
				{
					buffer = _buffers.Dequeue();
					// Pooled objects are assumed to carry an ENetDmxData message; any other
					// message type would throw here.
					var message = (ENetDmxData) buffer.ENet2Message;
					message.MessageLayer1 = messageLayer1;
					message.MessageLayer2 = messageLayer2;
					message.DmxFrameNo = frameNumber;
					message.DmxFlags = dataFlags;
					message.DmxFrametype1 = frameType1;
					message.DmxFrametype2 = frameType2;
					message.FrameKey1 = frameKey1;
					message.FrameKey2 = frameKey2;
					message.DmxStartByte1 = startByte1;
					message.DmxStartByte2 = startByte2;
					message.SourceUniverse1 = srcUniverse1;
					message.SourceUniverse2 = srcUniverse2;
					message.DestinationUniverse1 = destUniverse1;
					message.DestinationUniverse2 = destUniverse2;
					message.FrameLen1 = frameLength1;
					message.FrameLen2 = frameLength2;
					message.NumPackets = packetCount;
					message.PacketNumber = packetNumber;
					// The data arrays are stored by reference, so the caller must not change them
					// while the message is in use.
					message.DmxData1 = dmxData1;
					message.DmxData2 = dmxData2;
				}
			}
			// A new object is built only when the queue was empty, outside the lock.
			return buffer ?? new ENetDmxDataManagedClass(this, messageLayer1, messageLayer2, dmxData1, dmxData2, frameKey1, frameKey2,
				dataFlags, frameType1, frameType2, startByte1, startByte2, srcUniverse1, srcUniverse2,
				destUniverse1, destUniverse2, frameLength1, frameLength2, packetNumber, packetCount, frameNumber);
		}
		/// <summary>
		/// Returns are not checked, so each object should be returned once per GetBuffer.
		/// </summary>
		public void ReturnBuffer(ENetDmxDataManagedClass buffer)
		{
			lock (_lockObject)
				_buffers.Enqueue(buffer);
		}
	}
}
