/*
 * Numbers the DALI messages by position: None 0, Command 1, BusReflection 2.
 */
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer3ECubeDali : ushort
	{
		None,
		Command,
		BusReflection
	}
}
