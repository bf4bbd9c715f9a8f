/*
 * Numbers the file transfer messages by position, from None as 0 to EndOfData as 7.
 */
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer3ECubeFile : ushort
	{
		None,
		Open,
		OpenResponse,
		Read,
		ReadResponse,
		Write,
		WriteResponse,
		EndOfData
	}
}
