namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Third-level codes of the device-service file transfer messages (ECube
	/// <see cref="MessageLayer2ECube.Filetransfer"/>). They follow the codes 0 to 7 of the ECube
	/// file messages in <see cref="MessageLayer3ECubeFile"/>.
	/// </summary>
	internal enum MessageLayer3EFileTransfer : ushort
	{
		Request = 0x0010,
		RequestCancel = 0x0011,
		Data = 0x0012,
		Cancel = 0x0013
	}
}
