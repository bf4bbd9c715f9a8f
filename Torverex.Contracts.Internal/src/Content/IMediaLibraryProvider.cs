using System;
using System.Collections.Generic;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;

namespace Torverex.Contracts.Internal.Content
{
    /// <summary>
    /// Internal access to the media library: its items, removal and video import jobs.
    /// </summary>
    public interface IMediaLibraryProvider
    {
        /// <summary>
        /// Gets all media items as a flat list.
        /// </summary>
        IMediaLibraryItemInternal[] Items { get; }

        /// <summary>
        /// Gets the top level items of the library tree.
        /// </summary>
        IEnumerable<IMediaLibraryItemInternal> ItemTree { get; }

        /// <summary>
        /// Tells whether the library holds an item with the id.
        /// </summary>
        bool Contains(Guid id);

        /// <summary>
        /// Removes the item with the id from the library.
        /// </summary>
        void Remove(Guid id);

        /// <summary>
        /// Creates a job that imports a video file with default encoding parameters.
        /// </summary>
        IImportVideoJob GetImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryFolder, UserJobCreatorInternal creator);

        /// <summary>
        /// Creates a job that imports a video file with the given encoding parameters.
        /// </summary>
        IImportVideoJob GetImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryFolder, IEncodingParameters encodingParameters, UserJobCreatorInternal creator);
    }
}
