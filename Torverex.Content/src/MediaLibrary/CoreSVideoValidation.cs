/*
 * Checks that videos share one supported encoded resolution when the Core S flag is set; otherwise
 * every video passes. The first accepted video of exactly 320x180, 640x360 or 1280x720 locks that
 * size into the instance, and every later call must match it. For example, a 640x360 video first
 * locks 360, and a later 1280x720 video then returns false with isIncompatible set to true.
 */
using Torverex.Contracts.Internal.Content;
using log4net;

namespace Torverex.Content.MediaLibrary
{
    public class CoreSVideoValidation
    {
        private readonly ILog _log = LogManager.GetLogger("VideoEditingSession", "CoreSVideoValidation");
        /// <summary>
        /// The value -1 means no size is locked yet; once it is set to 180, 360 or 720, it does not
        /// change for this instance.
        /// </summary>
        private long _currentResolution;
        private bool _isCore_S;

        public CoreSVideoValidation(bool isCoreS)
        {
            _isCore_S = isCoreS;
            _currentResolution = -1;
        }

        public bool IsEncodingValid(IMediaLibraryVideoItemInternal video, out bool isIncompatible)
        {
            isIncompatible = false;
            // A null video passes without locking a size.
            if (video == null)
                return true;

            if (!_isCore_S)
                return true;

            _log.InfoFormat("video '{0}' ({1}x{2})", video.DisplayName, video.EncodedWidth, video.EncodedHeight);

            // A rejected first video leaves the value at -1, so the next call may still lock a
            // size.
            if (_currentResolution < 0)
            {
                if (Is180(video))
                {
                    _currentResolution = 180;
                    return true;
                }
                if (Is360(video))
                {
                    _currentResolution = 360;
                    return true;
                }
                if (Is720(video))
                {
                    _currentResolution = 720;
                    return true;
                }
                isIncompatible = true;
                return false;
            }
            if (_currentResolution == 180)
            {
                if (Is180(video))
                    return true;
                isIncompatible = true;
                return false;
            }
            if (_currentResolution == 360)
            {
                if (Is360(video))
                    return true;
                isIncompatible = true;
                return false;
            }
            if (_currentResolution == 720)
            {
                if (Is720(video))
                    return true;
                isIncompatible = true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Both width and height must match exactly, so 1280x719 or 720x1280 fails.
        /// </summary>
        private bool Is720(IMediaLibraryVideoItemInternal video)
        {
            if (video.EncodedWidth != 1280 || video.EncodedHeight != 720)
                return false;
            return true;
        }
        private bool Is360(IMediaLibraryVideoItemInternal video)
        {
            if (video.EncodedWidth != 640 || video.EncodedHeight != 360)
                return false;
            return true;
        }

        private bool Is180(IMediaLibraryVideoItemInternal video)
        {
            if (video.EncodedWidth != 320 || video.EncodedHeight != 180)
                return false;
            return true;
        }
    }
}
