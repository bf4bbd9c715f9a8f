namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Reflection states.
	/// </summary>
	public enum BusReflectionState : byte
	{
		/// <summary>
		/// Reflection not set, no need to echo the received command.
		/// </summary>
		None = 0,

		/// <summary>
		/// The received data is the echo of the sent command.
		/// </summary>
		Echo,

		/// <summary>
		/// Non <see cref="BusReflectionState.Echo"/>, the data came from another device.
		/// </summary>
		Bus,

		/// <summary>
		/// A collision on the underlying message bus occurred.
		/// </summary>
		Collision,

		/// <summary>
		/// Reflection waiting state, there is already a command sent that should be echoed.
		/// </summary>
		Busy,

		/// <summary>
		/// The block is timed out.
		/// </summary>
		Timeout,
		/// <summary>
		/// Error: Bus short.
		/// </summary>
		ErrorShort,
		/// <summary>
		/// Error: Bus voltage.
		/// </summary>
		ErrorBusVoltage
	}
}
