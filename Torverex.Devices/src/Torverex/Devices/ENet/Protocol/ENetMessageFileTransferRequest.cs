using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Asks the file transfer service for a transfer: its type, the device's time stamp and the
	/// zero-terminated file name in a 128-byte field.
	/// </summary>
	internal sealed class ENetMessageFileTransferRequest : ENetMessageFileTransfer
	{
		public EFileTransferType Type;
		public uint TimestampFromDevice;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
		public byte[] FileName;

		public ENetMessageFileTransferRequest()
			: base(MessageLayer3EFileTransfer.Request)
		{
		}
	}
}
