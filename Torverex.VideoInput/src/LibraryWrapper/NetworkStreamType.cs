/*
 * Kinds of network stream; Unknown is -1, outside the defined kinds.
 */
namespace Torverex.VideoInput.LibraryWrapper
{
  public enum NetworkStreamType
  {
    Unknown = -1,
    SpoutStream = 0,
  }
}
