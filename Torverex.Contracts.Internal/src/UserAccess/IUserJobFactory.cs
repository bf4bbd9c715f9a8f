/*
 * Creates the three job kinds: file download, user-defined and video import. Each one is tagged
 * with a creator value.
 */
using System;
using System.Threading;
using Torverex.Contracts.Content;
using Torverex.Contracts.UserAccess;

namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IUserJobFactory
    {
        IUserJob GetFileDownloadJob(Uri uri, string fileName, UserJobCreatorInternal creator);

        /// <summary>
        /// The user-defined job wraps a delegate that receives a CancellationToken and returns an
        /// object.
        /// </summary>
        IUserDefinedJob GetUserDefinedJob(Func<CancellationToken, object> job, UserJobCreatorInternal creator);

        IImportVideoJob GetImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryFolder, IEncodingParameters encodingParameters, UserJobCreatorInternal creator);
    }
}
