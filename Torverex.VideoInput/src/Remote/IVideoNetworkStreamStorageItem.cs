/*
 * Storage item for a network stream, adding the stream kind.
 */
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.Remote
{
	internal interface IVideoNetworkStreamStorageItem : IVideoInputLibraryStorageItem
	{
		NetworkStreamType StreamType { get; }
	}
}
