namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Interface for DALI command frame.
	/// </summary>
	public interface IDaliCommandFrame
	{
		/// <summary>
		/// Line number.
		/// </summary>
		byte LineNo { get; set; }

		/// <summary>
		/// Direction of the command frame.
		/// </summary>
		SignalDirection Direction { get; set; }

		/// <summary>
		/// Reflection state of the bus.
		/// </summary>
		BusReflectionState ReflectionState { get; set; }

		/// <summary>
		/// Gets the raw data from the command frame.
		/// </summary>
		/// <returns></returns>
		byte[] Data { get; }

		/// <summary>
		/// Information of the frame lenghth.
		/// </summary>
		/// <returns></returns>
		byte BitCount { get; }

		/// <summary>
		/// Gets the timestamp of a sent command frame in microseconds.
		/// </summary>
		/// <returns></returns>
		long TimestampInMicros { get; }

		/// <summary>
		/// Gets the timestamp of a sent command frame in milliseconds.
		/// </summary>
		/// <returns></returns>
		uint TimestampInMs { get; }

		/// <summary>
		/// The flag whether the command should be sent twice.
		/// The automatic send twice functionality may be disabled here.
		/// </summary>
		bool SendTwice { get; set; }

		/// <summary>
		/// Read-only. The priority is fixed when the frame is created.
		/// </summary>
		CommandPriority CommandPriority { get; }
	}
}
