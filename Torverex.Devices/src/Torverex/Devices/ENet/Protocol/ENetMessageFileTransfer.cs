namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Base of the device-service file transfer messages (ECube
	/// <see cref="MessageLayer2ECube.Filetransfer"/>): the sender (source and service) and the id
	/// of the file transfer service on the device.
	/// </summary>
	internal abstract class ENetMessageFileTransfer : ENetECube<MessageLayer3EFileTransfer>
	{
		public EFileTransferSource Source;
		public ushort SourceService;
		public uint DeviceServiceId;

		protected ENetMessageFileTransfer(MessageLayer3EFileTransfer messageLayer3)
			: base(MessageLayer2ECube.Filetransfer, messageLayer3)
		{
		}
	}
}
