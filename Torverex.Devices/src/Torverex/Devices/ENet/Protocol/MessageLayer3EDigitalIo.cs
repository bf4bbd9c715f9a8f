namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Third-level codes of the digital input messages (ECube <see cref="MessageLayer2ECube.Digitalio"/>). They follow the codes 0 to 4 of the ECube digital I/O messages in <see cref="MessageLayer3ECubeDigitalIo"/>.
	/// </summary>
	internal enum MessageLayer3EDigitalIo : ushort
	{
		Read = 0x0010,
		ValueMaskedUpdated = 0x0011
	}
}
