/*
 * Names the four lifecycle states that the render engine control switches between.
 */
namespace Torverex.RenderEngine.Core
{
	public enum EngineState
	{
		Stopped,
		Running,
		Paused,
		Stopping
	}
}
