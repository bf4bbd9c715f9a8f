namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Asks a device service to open a stream on a device path: the intent, the tag, the content
	/// format and the zero-terminated path.
	/// </summary>
	internal sealed class ENetMessageStreamDevicePathRequest : ENetMessageStream
	{
		public EStreamIntent StreamIntent;
		public uint DeviceServiceTag;
		public EStreamFormat Format;
		public byte[] Content;

		public ENetMessageStreamDevicePathRequest()
		{
			MessageLayer2 = MessageLayer2EStream.DevicePathRequest;
		}
	}
}
