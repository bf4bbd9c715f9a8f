/*
 * Lifetime scopes for the video-input module; only one is defined.
 */
namespace Torverex.VideoInput
{
  public enum VideoInputLifetimeScope
  {
    VideoInputModuleLifetimeScope = 0,
  }
}
