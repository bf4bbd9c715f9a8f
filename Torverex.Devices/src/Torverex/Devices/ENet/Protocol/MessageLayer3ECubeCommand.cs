/*
 * Numbers the device command messages by position, None 0 through Dfu 5.
 */
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer3ECubeCommand : ushort
	{
		None,
		Reset,
		EnterLoader,
		StartApp,
		Factoryreset,
		Dfu
	}
}
