namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Second-level codes of the dimmer messages (layer 1 <see cref="MessageLayer1ENet.Dim"/>; the light output status goes under <see cref="MessageLayer1ENet.Dmx"/> and follows the codes 0 to 5 of <see cref="MessageLayer2Dmx"/>).
	/// </summary>
	internal enum MessageLayer2Dim : ushort
	{
		None = 0x0000,
		ConfigData = 0x0010,
		AnalogConfigData = 0x0011,
		LightData = 0x0012
	}
}
