namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Second-level codes of the device-service stream messages (first level
	/// <see cref="MessageLayer1ENet.Stream"/>). They follow the codes 0 to 5 of the legacy file
	/// streams in <see cref="MessageLayer2Stream"/>.
	/// </summary>
	internal enum MessageLayer2EStream : ushort
	{
		DevicePathRequest = 0x0010,
		DevicePathRequestDestroy = 0x0011,
		ServiceAheadRequest = 0x0012,
		WritableResponse = 0x0013
	}
}
