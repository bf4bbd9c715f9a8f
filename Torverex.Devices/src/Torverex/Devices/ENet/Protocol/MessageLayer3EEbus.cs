namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Third-level codes of the EBus messages (ECube <see cref="MessageLayer2ECube.Ebus"/>). They follow the codes 0 to 4 of the ECube EBus messages in <see cref="MessageLayer3ECubeEBus"/>.
	/// </summary>
	internal enum MessageLayer3EEbus : ushort
	{
		Request = 0x0010,
		Control = 0x0011
	}
}
