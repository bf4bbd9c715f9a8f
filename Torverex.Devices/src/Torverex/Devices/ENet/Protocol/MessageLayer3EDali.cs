namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Third-level codes of the DALI messages (ECube <see cref="MessageLayer2ECube.Dali"/>). They follow the codes 0 to 2 of the ECube DALI messages in <see cref="MessageLayer3ECubeDali"/>.
	/// </summary>
	internal enum MessageLayer3EDali : ushort
	{
		Command = 0x0010
	}
}
