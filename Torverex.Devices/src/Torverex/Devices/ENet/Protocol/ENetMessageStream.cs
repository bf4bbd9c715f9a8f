namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Base of the device-service stream messages: the sender (source, source type and address)
	/// and the id of the device service the stream belongs to.
	/// </summary>
	internal abstract class ENetMessageStream : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Stream;
		public MessageLayer2EStream MessageLayer2;
		public EStreamSource Source;
		public EStreamSourceType SourceType;
		public uint SourceAddress;
		public uint DeviceServiceId;
	}
}
