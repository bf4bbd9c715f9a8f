namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Third-level codes of the analog output messages (ECube <see cref="MessageLayer2ECube.Analogio"/>). They follow the codes 0 to 4 of the ECube analog I/O messages in <see cref="MessageLayer3ECubeAnalogIo"/>.
	/// </summary>
	internal enum MessageLayer3EAnalogIo : ushort
	{
		Write = 0x0010
	}
}
