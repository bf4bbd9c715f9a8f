namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// DMX levels for an output channel of a controller, the start code first. Sent only: it has the layer codes of <see cref="ENetECubeDmxSend"/>, so a received datagram with them is decoded as that message.
	/// </summary>
	internal sealed class ENetMessageEcubeDmxProtocolSend : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
		public MessageLayer2ECube MessageLayer2 = MessageLayer2ECube.Dmx;
		public MessageLayer3ECubeDmx MessageLayer3 = MessageLayer3ECubeDmx.Send;
		public uint DeviceOutputChannel;
		public ushort MessageLength;
		public ushort ReservedDestination;
		public byte Start;
		public byte[] Levels;

		protected internal override ENet2Message Refine(byte[] messageBuffer, int validDataSize)
		{
			return Decode(typeof(ENetECubeDmxSend), messageBuffer, validDataSize);
		}
	}
}
