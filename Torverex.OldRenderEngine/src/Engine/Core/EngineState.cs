/*
 * Defines four engine states: stopped, running, paused and stopping.
 */
namespace Torverex.OldRenderEngine.Engine.Core
{
  public enum EngineState
  {
    Stopped,
    Running,
    Paused,
    Stopping,
  }
}
