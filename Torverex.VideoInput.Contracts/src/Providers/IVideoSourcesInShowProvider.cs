using System.Collections.Generic;
using Torverex.VideoInput.Contracts.SourcesManagement;

namespace Torverex.VideoInput.Contracts.Providers
{
    /// <summary>
    /// Lists the video sources that are configured in the current show.
    /// </summary>
    public interface IVideoSourcesInShowProvider
    {
        /// <summary>
        /// Returns a descriptor for each video source configured in the show.
        /// </summary>
        ICollection<IVideoSourceDescriptor> GetVideoSourcesInShow();
    }
}
