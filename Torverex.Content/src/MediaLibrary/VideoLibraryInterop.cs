namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Result of a decoder call of the native video library; Success is 0.
    /// </summary>
    public enum DecoderStatus
    {
        Success = 0,
        ErrUnknown,
        ErrNotFound,
        ErrUnsupported
    }

    /// <summary>
    /// Which output formats the native decoder offers for a video.
    /// </summary>
    public enum DecoderRgbCapabilities
    {
        None = 0,
        RgbOutputOnly,
        BothPreferRgb,
        BothPreferYuv
    }

    /// <summary>
    /// Result of an encoder call of the native video library; Ok is 0.
    /// </summary>
    public enum VideoLibraryWrapperError
    {
        Ok = 0,
        ErrUnknown,
        ErrUnsupported
    }
}
