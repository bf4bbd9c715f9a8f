namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Asks dimmers for the status of their light output at <see cref="SyncReference"/>.
	/// </summary>
	internal sealed class ENetMessageDimLightOutputDeviceStatus : ENet2Message
	{
		public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Dmx;
		public MessageLayer2Dim MessageLayer2 = MessageLayer2Dim.LightData;
		public uint SyncReference;
	}
}
