/*
 * Numbers the digital I/O messages by position, None 0 to Event 4; reordering shifts every value.
 */
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer3ECubeDigitalIo : ushort
	{
		None,
		Read,
		Response,
		Write,
		Event
	}
}
