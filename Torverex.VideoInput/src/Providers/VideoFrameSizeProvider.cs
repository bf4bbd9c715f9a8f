/*
 * Creates frame-size objects backed by the wrapper's FrameSize type, either from a given width and
 * height or, with no arguments, as an empty 0 by 0 size.
 */
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Providers;
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.Providers
{
	internal class VideoFrameSizeProvider : IVideoFrameSizeProvider
    {
        public IVideoFrameSize Create(uint width, uint height)
        {
            return new FrameSize(width, height);
        }

        public IVideoFrameSize Create()
        {
            return new FrameSize(0, 0);
        }
    }
}
