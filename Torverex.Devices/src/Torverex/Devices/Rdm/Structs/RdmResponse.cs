using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Structs
{
	/// <summary>
	/// A received RDM response: the decoded header (an <see cref="RdmMessage"/> or another
	/// message kind), the parameter data and where and how it came in.
	/// </summary>
	internal sealed class RdmResponse
	{
		public RdmResponse(IRdmMessage messageStruct, byte[] payloadBytes, ushort sourcePort, int dataLength, RdmResponseKind responseKind, uint packetId)
		{
			MessageStruct = messageStruct;
			PayloadBytes = payloadBytes ?? new byte[0];
			SourcePort = sourcePort;
			DataLength = dataLength;
			ResponseKind = responseKind;
			PacketId = packetId;
		}

		public IRdmMessage MessageStruct { get; }

		public byte[] PayloadBytes { get; }

		public int PayloadLength => PayloadBytes.Length;

		public int PdlSize => PayloadBytes.Length;

		public ushort SourcePort { get; }

		/// <summary>
		/// Length of the received frame.
		/// </summary>
		public int DataLength { get; }

		public int Length => DataLength;

		public RdmResponseKind ResponseKind { get; }

		public uint PacketId { get; }
	}
}
