using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// An RDM request ready to send: header, parameter data and the whole frame (start code,
	/// header, parameter data, checksum) in <see cref="Data"/>.
	/// </summary>
	internal sealed class RdmRequest
	{
		private RdmMessage m_requestStruct;

		public RdmRequest(byte subStartCode, RdmRawUniqueId destination, RdmRawUniqueId source, byte transactionNumber, byte portId, ushort subDeviceIndex, RdmCommandClass commandClass, RdmParameterId parameterId, ushort dataLength, byte[] payload, ushort sourcePort, ushort destinationPort, RdmCommandClass[] expectedResponses, uint packetId)
		{
			Payload = payload ?? new byte[0];
			if (dataLength > Payload.Length || dataLength > 231)
				throw new ArgumentOutOfRangeException(nameof(dataLength));

			m_requestStruct = new RdmMessage
			{
				SubStartCode = subStartCode,
				Length = (byte)(24 + dataLength),
				Destination = destination,
				Source = source,
				TransactionNumber = transactionNumber,
				PortId = portId,
				MessageCount = 0,
				// Taken as given: the senders (RdmRequestHelper, RdmBroadcastTask) swap it to wire
				// order on little-endian hosts themselves.
				SubDeviceIndex = subDeviceIndex,
				CommandClass = commandClass,
				ParameterId = parameterId,
				PDL = (byte)dataLength
			};
			SourcePort = sourcePort;
			DestinationPort = destinationPort;
			ExpectedResponses = expectedResponses ?? new RdmCommandClass[0];
			PacketId = packetId;
			Data = BuildFrame(m_requestStruct, Payload, dataLength);
		}

		public RdmMessage RequestStruct => m_requestStruct;

		/// <summary>
		/// The parameter data.
		/// </summary>
		public byte[] Payload { get; }

		/// <summary>
		/// The whole frame as it goes on the line.
		/// </summary>
		public byte[] Data { get; }

		public int DataLength => Data.Length;

		public ushort SourcePort { get; }

		public ushort DestinationPort { get; }

		public RdmCommandClass[] ExpectedResponses { get; }

		public uint PacketId { get; }

		/// <summary>
		/// Start code, header, parameter data and the 16 bit sum of all these bytes, most
		/// significant byte first.
		/// </summary>
		internal static byte[] BuildFrame(RdmMessage header, byte[] payload, int payloadLength)
		{
			byte[] headerBytes = header.StructureToBytes();
			var frame = new byte[1 + headerBytes.Length + payloadLength + 2];
			frame[0] = RdmMessage.StartCode;
			Buffer.BlockCopy(headerBytes, 0, frame, 1, headerBytes.Length);
			Buffer.BlockCopy(payload, 0, frame, 1 + headerBytes.Length, payloadLength);

			ushort checksum = 0;
			for (int i = 0; i < frame.Length - 2; i++)
				checksum += frame[i];
			frame[frame.Length - 2] = (byte)(checksum >> 8);
			frame[frame.Length - 1] = (byte)checksum;
			return frame;
		}
	}
}
