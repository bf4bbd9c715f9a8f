namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Asks the device service how much it can take ahead on the service channel: the tag and
	/// the channel length.
	/// </summary>
	internal sealed class ENetMessageStreamServiceAheadRequest : ENetMessageStream
	{
		public uint DeviceServiceTag;
		public ushort ServiceChannelLength;

		public ENetMessageStreamServiceAheadRequest()
		{
			MessageLayer2 = MessageLayer2EStream.ServiceAheadRequest;
		}
	}
}
