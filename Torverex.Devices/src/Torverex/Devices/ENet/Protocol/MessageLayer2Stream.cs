/*
 * Numbers the layer-2 stream messages by position, from Open as 0 to OpenAck as 5.
 */
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer2Stream : ushort
	{
		Open,
		Data,
		Ack,
		Req,
		Eod,
		OpenAck
	}
}
