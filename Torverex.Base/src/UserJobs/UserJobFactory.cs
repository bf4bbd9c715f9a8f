using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using System;
using System.Threading;

namespace UserJobs
{
    /// <summary>
    /// Builds the background jobs on the one <see cref="IUserJobs"/>; video imports come from the
    /// media library, which is asked only when an import is built.
    /// </summary>
    internal sealed class UserJobFactory : IUserJobFactory
    {
        private readonly IUserJobs _userJobs;
        private readonly Lazy<IMediaLibraryProvider> _mediaLibraryProvider;

        public UserJobFactory(IUserJobs userJobs, Lazy<IMediaLibraryProvider> mediaLibraryProvider)
        {
            this._userJobs = userJobs ?? throw new ArgumentNullException(nameof(userJobs));
            this._mediaLibraryProvider = mediaLibraryProvider ?? throw new ArgumentNullException(nameof(mediaLibraryProvider));
        }

        public IUserJob GetFileDownloadJob(Uri uri, string fileName, UserJobCreatorInternal creator)
        {
            return new FileDownloadJob(uri, fileName, creator, this._userJobs);
        }

        public IUserDefinedJob GetUserDefinedJob(Func<CancellationToken, object> job, UserJobCreatorInternal creator)
        {
            return new UserDefinedJob(job, creator, this._userJobs);
        }

        public IImportVideoJob GetImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryFolder, IEncodingParameters encodingParameters, UserJobCreatorInternal creator)
        {
            return this._mediaLibraryProvider.Value.GetImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryFolder, encodingParameters, creator);
        }
    }
}
