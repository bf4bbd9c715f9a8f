/*
 * Pools ENetEpixDataManagedClass objects the same way the DMX manager does. A queued object has
 * its ENetEpixData message fields overwritten from the arguments; otherwise a new object that
 * knows this manager is built. ReturnBuffer requeues an object, and all queue access is under
 * _lockObject.
 */
using System.Collections.Generic;
using Torverex.Devices.ENet.Protocol;
namespace Torverex.Devices.ENet.Management
{
	internal sealed class ENetEpixDataManager
	{
		private readonly object _lockObject = new object();
		private readonly Queue<ENetEpixDataManagedClass> _buffers = new Queue<ENetEpixDataManagedClass>();
		public ENetEpixDataManagedClass GetBuffer(MessageLayer1ENet messageLayer1, MessageLayer2Dmx messageLayer2, byte[] epixData, ushort dataLength,
												  ushort totalDataLength, ushort dataOffset, uint frameKey, ENetDmxDataFlags dataFlags, ushort srcUniverse, byte dstUniverse, byte startByte,
		                                          ENetDmxFrametypes frameType, uint frameNumber)
		{
			ENetEpixDataManagedClass buffer = null;
			lock (_lockObject)
			{
				if (_buffers.Count > 0)
				{
					buffer = _buffers.Dequeue();
					// Assumes every pooled object carries an ENetEpixData message.
					var message = (ENetEpixData) buffer.ENet2Message;
					message.MessageLayer1 = messageLayer1;
					message.MessageLayer2 = messageLayer2;
					message.DmxFrameNo = frameNumber;
					message.EpixFlags = dataFlags;
					message.EpixFrametype = frameType;
					message.FrameKey = frameKey;
					message.EpixStartByte = startByte;
					message.SourceUniverse = srcUniverse;
					message.DestinationUniverse = dstUniverse;
					// The fields take differently named arguments: Offset takes dataOffset,
					// FrameLen takes dataLength and TotalLen takes totalDataLength.
					message.Offset = dataOffset;
					message.FrameLen = dataLength;
					message.TotalLen = totalDataLength;
					message.EpixData = epixData;
				}
			}
			return buffer ?? new ENetEpixDataManagedClass(this, messageLayer1, messageLayer2, epixData, dataLength,
				totalDataLength, dataOffset, frameKey, dataFlags, srcUniverse, dstUniverse, startByte, frameType, frameNumber);
		}
		public void ReturnBuffer(ENetEpixDataManagedClass buffer)
		{
			lock (_lockObject)
				_buffers.Enqueue(buffer);
		}
	}
}
