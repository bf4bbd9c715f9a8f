namespace Torverex.RenderEngine.Core
{
	/// <summary>
	/// Interface exposed for NCE control (created as a Singleton in Autofac).
	/// </summary>
	public interface IRenderEngineControl
	{
		/// <summary>
		/// Get or set the desired frames per second rate.
		/// </summary>
		/// <value>The frames per second.</value>
		float DesiredFramesPerSecond { get; set; }

		/// <summary>
		/// Get the current frames per second rate.
		/// </summary>
		/// <value>The frames per second.</value>
		float CurrentFramesPerSecond { get; }

		/// <summary>
		/// Gets the time (absolute in 1/10000th of a millisecond) since this object was created.
		/// </summary>
		/// <value>The start time.</value>
		long StartTime { get; }

		/// <summary>
		/// Gets the time (absolute in 1/10000th of a millisecond) since Start() was called.
		/// </summary>
		/// <value>The position.</value>
		long Position { get; }

		/// <summary>
		/// Gets the engine state.
		/// </summary>
		/// <value>The state.</value>
		EngineState State { get; }

		/// <summary>
		/// Start the render engine.
		/// </summary>
		void Start();

		/// <summary>
		/// Pause the render engine.
		/// </summary>
		void Pause();

		/// <summary>
		/// Resume the render engine.
		/// </summary>
		void Resume();

		/// <summary>
		/// Stop the render engine.
		/// </summary>
		void Stop();

		/// <summary>
		/// Set the remote start position for synchronisation with a remote render engine.
		/// </summary>
		/// <param name="remoteStartPosition">The remote start position in 10th of a millisecond.</param>
		void SetSynchronisationStart(long remoteStartPosition);

	}
}
