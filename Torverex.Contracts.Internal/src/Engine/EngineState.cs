namespace Torverex.Contracts.Internal.Engine
{
	/// <summary>
	/// The run state of the render engine.
	/// </summary>
	public enum EngineState
	{
		Halted,
		Running,
		Paused,
		Stopping,
	}
}
