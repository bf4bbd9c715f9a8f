/*
 * Numbers the eBus messages by position, from None as 0 to Event as 4.
 */
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer3ECubeEBus : ushort
	{
		None,
		GetStatus,
		GetStatusResponse,
		Write,
		Event
	}
}
