using System;

namespace Torverex.Contracts.Internal.Engine
{
	/// <summary>
	/// The render engine core as other parts see it: its run state, timing and frame rate.
	/// </summary>
	public interface IEngineCoreInternal
	{
		/// <summary>
		/// Raised when the engine started.
		/// </summary>
		event EventHandler Started;

		/// <summary>
		/// Raised when the engine failed.
		/// </summary>
		event EventHandler Failed;

		/// <summary>
		/// Raised when the same error keeps occurring while the engine runs.
		/// </summary>
		event EventHandler RecurringErrorOccurred;

		EngineState State { get; }

		/// <summary>
		/// Gets or sets the time between two frames, in microseconds.
		/// </summary>
		long UpdateInterval { get; set; }

		byte MaximumEngineFps { get; }

		byte DefaultEngineFps { get; }

		/// <summary>
		/// Gets the frame rate actually reached.
		/// </summary>
		float Fps { get; }

		long StartTime { get; }

		long Position { get; }

		bool UnloadShowOnError { get; }
	}
}
