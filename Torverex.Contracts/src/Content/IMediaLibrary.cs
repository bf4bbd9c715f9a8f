/*
 * Media library access. It offers items as a flat array or as a tree, removal and in-use checks by
 * Guid, and video import jobs. Encoding parameters for those jobs come from
 * CreateEncodingParameters.
 */
using System;
using Torverex.Contracts.UserAccess;

namespace Torverex.Contracts.Content
{
    public interface IMediaLibrary
    {
        IEncodingParameters CreateEncodingParameters();
        IEncodingParameters CreateEncodingParameters(int width, int height, int bitRate);

        IMediaLibraryItem[] Items { get; }

        IMediaLibraryItem[] ItemsTree { get; }  // More performant way to query the hierarchy

        /// <summary>
        /// Reports the outcome as a bool; IsItemInUse answers the separate in-use question for the
        /// same id.
        /// </summary>
        bool TryRemoveMediaLibraryItem(Guid id);

        bool IsItemInUse(Guid id);

        /// <summary>
        /// This overload takes no encoding parameters; the one below accepts an IEncodingParameters
        /// instance.
        /// </summary>
        IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath);
        IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath, IEncodingParameters encodingParameters);
    }
}
