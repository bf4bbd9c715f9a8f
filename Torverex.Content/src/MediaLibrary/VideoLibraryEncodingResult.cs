namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Specifies the return codes of the VIDEO Media Library Encoding Engine.
    /// </summary>
    public enum VideoLibraryEncodingResult
    {
        /// <summary>
        /// The only positive code; zero means success and every failure other than this one is
        /// negative, so callers cannot test for failure with "less than zero" alone.
        /// </summary>
        ErrNotInitialized = 1,

        /// <summary>
        /// The function completed without error
        /// </summary>
        ErrNone = 0,

        /// <summary>
        /// The object, name, or property was not found. 
        /// </summary>
        ErrFound = -1,

       /// <summary>
        /// An unknown error occurred. 
        /// </summary>
        ErrUnknown = -2,

        /// <summary>
        /// The operation was cancelled. 
        /// </summary>
        ErrCancelled = -3,

        /// <summary>
        /// The operation is not yet implemented. 
        /// </summary>
        ErrNotImplemented = -4
    }
}
