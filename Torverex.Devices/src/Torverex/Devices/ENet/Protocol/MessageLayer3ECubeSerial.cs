/*
 * Numbers the serial port messages by position, from None as 0 to Event as 7.
 */
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer3ECubeSerial : ushort
	{
		None,
		Config,
		ConfigResponse,
		Send,
		SendResponse,
		Receive,
		ReceiveData,
		Event
	}
}
