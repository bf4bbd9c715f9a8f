using System;
using System.Collections.ObjectModel;

namespace Torverex.VideoInput.Contracts.SourcesManagement
{
    /// <summary>
    /// Keeps the list of video sources currently available.
    /// </summary>
    public interface IVideoSourceManager : IDisposable
    {
        /// <summary>
        /// Gets the available video sources.
        /// </summary>
        ReadOnlyObservableCollection<IVideoSourceDescriptor> Sources { get; }
    }
}
