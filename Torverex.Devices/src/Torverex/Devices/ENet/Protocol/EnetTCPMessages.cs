namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Event numbers of ENet v1 datagrams (<see cref="ENet1Message.EventID"/>). A device-info
	/// broadcast is a status message, which carries no event.
	/// </summary>
	public enum EnetTCPMessages : uint
	{
		ENET_UDP_DEVICE_INFO = ENet1Message.ENet1EventID.None
	}
}
