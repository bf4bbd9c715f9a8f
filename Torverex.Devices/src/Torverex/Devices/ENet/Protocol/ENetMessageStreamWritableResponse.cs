namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Tells the device service that the stream is writable: the channel length and the device
	/// handle.
	/// </summary>
	internal sealed class ENetMessageStreamWritableResponse : ENetMessageStream
	{
		public ushort ServiceChannelLength;
		public byte[] DeviceHandle;

		public ENetMessageStreamWritableResponse()
		{
			MessageLayer2 = MessageLayer2EStream.WritableResponse;
		}
	}
}
