namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// How long a dimmer output command holds: not at all (None) or until the next command (Infinite).
	/// </summary>
	public enum DimmerDurationType : byte
	{
		None,
		Infinite
	}
}
