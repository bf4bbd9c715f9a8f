namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Ramp rate of a dimmer output; the creator's default is no ramp.
	/// </summary>
	public enum DimmerRampRate : byte
	{
		Rate0ms
	}
}
