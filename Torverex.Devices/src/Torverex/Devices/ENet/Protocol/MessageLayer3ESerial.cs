namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Third-level codes of the serial transfer messages (ECube <see cref="MessageLayer2ECube.Serial"/>). They follow the codes 0 to 7 of the ECube serial messages in <see cref="MessageLayer3ECubeSerial"/>.
	/// </summary>
	internal enum MessageLayer3ESerial : ushort
	{
		Configure = 0x0010,
		Send = 0x0011,
		Request = 0x0012
	}
}
