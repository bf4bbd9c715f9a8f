namespace Torverex.Contracts.Internal.Data
{
    /// <summary>
    /// Selects how text is turned into bytes; Binary keeps raw octets with no character set.
    /// </summary>
    public enum StringEncoding
    {
        /// <summary>
        /// Use old fashioned national charset
        /// </summary>
        ANSI,
        /// <summary>
        /// Use 7 bit character set
        /// </summary>
        ASCII,
        /// <summary>
        /// Use Unicode Transformation Format - 8 bit
        /// </summary>
        UTF8,
        /// <summary>
        /// Store bytes in a corresponding octet string (8 bit without any defined character set)
        /// </summary>
        Binary
    }
}
