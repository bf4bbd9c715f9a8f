using System.Diagnostics.CodeAnalysis;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// List of possible merging strategies for DMX universe channels
    /// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum ChannelMergeMethod
    {
        /// <summary>
        /// Enum names are lower-case with underscores, which may be relied on wherever names are
        /// written as text.
        /// </summary>
        dynamic_priority_blending,
        static_priority_blending,
        highest_takes_precedence,
        lowest_takes_precedence
    }
}
