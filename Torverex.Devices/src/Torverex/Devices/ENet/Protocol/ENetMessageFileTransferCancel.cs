namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Ends a running file transfer with a status.
	/// </summary>
	internal sealed class ENetMessageFileTransferCancel : ENetMessageFileTransfer
	{
		public uint Status;
		public uint Reserved;

		public ENetMessageFileTransferCancel()
			: base(MessageLayer3EFileTransfer.Cancel)
		{
		}
	}
}
