namespace Torverex.Content.MediaLibrary
{
    public enum VideoLibraryLogLevel
    {
        /// <summary>
        /// Ordered from least to most verbose; each level includes everything logged by the levels
        /// declared before it, so keep the order.
        /// </summary>
        Fatal,

        /// <summary>
        /// Logs only any kind of critical errors. This level is recommended for producution use.
        /// </summary>
        Error,

        /// <summary>
        /// Logs errors and warnings. This level is recommended for media analysis and pipeline debugging.
        /// </summary>
        Warn,

        /// <summary>
        /// Logs errors, warnings and informational messages. This level is recommended for deep media analysis and pipeline debugging.
        /// </summary>
        Info,

        /// <summary>
        /// This level is suggested for deep debugging. Having the debug level set will log all possible kind of messages. Expect a huge performance impact.        
        /// </summary>
        Debug
    }
}
