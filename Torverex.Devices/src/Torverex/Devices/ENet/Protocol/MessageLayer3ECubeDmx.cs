/*
 * Numbers the DMX messages by position, None 0 to SendRaw 14; an inserted member shifts all later
 * values.
 */
using Torverex.Devices.Rdm.Structs;
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer3ECubeDmx : ushort
	{
		None,
		Send,
		Sync,
		RdmSend,
		RdmResponse,
		PictInfoRequest,
		PictInfoResponse,
		ListenerConfig,
		Listen,
		Receive,
		Enable,
		Disable,
		Write,
		Refresh,
		SendRaw
	}
}
