namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Withdraws a transfer request from the file transfer service.
	/// </summary>
	internal sealed class ENetMessageFileTransferRequestCancel : ENetMessageFileTransfer
	{
		public ENetMessageFileTransferRequestCancel()
			: base(MessageLayer3EFileTransfer.RequestCancel)
		{
		}
	}
}
