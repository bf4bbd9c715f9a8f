namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Closes the stream that a device path request opened on the device service.
	/// </summary>
	internal sealed class ENetMessageStreamDevicePathRequestDestroy : ENetMessageStream
	{
		public ENetMessageStreamDevicePathRequestDestroy()
		{
			MessageLayer2 = MessageLayer2EStream.DevicePathRequestDestroy;
		}
	}
}
