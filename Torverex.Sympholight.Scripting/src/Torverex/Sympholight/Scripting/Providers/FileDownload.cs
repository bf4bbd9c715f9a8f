/*
 * Creates file download jobs on behalf of scripts. The storage and the job factory are read once
 * from ScriptServiceLocator in the constructor, and construction fails if either is missing. Each
 * Create checks the license, validates its arguments and resolves the destination folder for the
 * given UserLocation through the storage. It then asks the factory for a job tagged as created by
 * a script. The factory's result is cast with as, so an object that is not an IFileDownloadJob
 * comes back as null. Overloads with an explicit file name confine it to the folder via
 * CombineInFolder, while the others take the name from the source's last path segment and require
 * an extension.
 */
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using Torverex.Sympholight.Scripting.Management;
using License;
using System;
using System.IO;
using Torverex.License.Contracts.Internal;
using System.Reflection;

namespace Torverex.Sympholight.Scripting.Providers
{
    sealed internal class FileDownload : IFileDownload
    {
        private readonly IUserStorage _storage;
        private readonly IUserJobFactory _userJobFactory;

        internal FileDownload()
        {
            _storage = ScriptServiceLocator.UserStorage;
            _userJobFactory = ScriptServiceLocator.UserJobFactory;

            // Throwing in the constructor means a missing service surfaces when the provider is
            // created, not on the first Create call.
            if (_storage == null)
                throw new NullReferenceException("The IUserStorage must not be null.");

            if (_userJobFactory == null)
                throw new NullReferenceException("The IUserJobFactory must not be null.");
        }

        public IFileDownloadJob Create(string source, UserLocation destination, string fileName)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            if (string.IsNullOrEmpty(source))
                throw new ArgumentException("The source must not be null or empty.", nameof(source));

            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("The file name must not be null or empty.", nameof(fileName));

            // new Uri throws UriFormatException for a relative or malformed string; the target
            // path is storage folder plus file name, which must stay inside the folder.
            return _userJobFactory.GetFileDownloadJob(new Uri(source), CombineInFolder(_storage.GetPath(destination), fileName), UserJobCreatorInternal.Script) as IFileDownloadJob;
        }

        public IFileDownloadJob Create(Uri source, UserLocation destination, string fileName)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("The file name must not be null or empty.", nameof(fileName));

            // Unlike the string overload, a ready Uri is used as given, so no Uri parsing error
            // can arise here.
            return _userJobFactory.GetFileDownloadJob(source, CombineInFolder(_storage.GetPath(destination), fileName), UserJobCreatorInternal.Script) as IFileDownloadJob;
        }

        /// <summary>
        /// Combines the folder and the file name and requires the result to stay inside the folder.
        /// </summary>
        private static string CombineInFolder(string folder, string fileName)
        {
            // Example with folder "/data/user": root is "/data/user" and prefix is "/data/user/".
            // Then "a.txt" resolves to "/data/user/a.txt" and passes, while "../x.txt" resolves to
            // "/data/x.txt" and fails. A rooted name such as "/etc/x" makes Path.Combine return
            // the name itself, so it fails too.
            var root = Path.GetFullPath(folder);
            // The trailing separator stops a sibling such as "/data/user2/x" from matching the
            // prefix "/data/user". The ordinal comparison is case-sensitive.
            var prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(Path.Combine(root, fileName)).StartsWith(prefix, StringComparison.Ordinal))
                throw new ArgumentException("The file name must resolve to a path inside the storage folder.", nameof(fileName));

            // The check runs on the normalised full path, but the returned path joins the folder
            // exactly as the storage returned it.
            return Path.Combine(folder, fileName);
        }

        public IFileDownloadJob Create(string source, UserLocation destination)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            if (string.IsNullOrEmpty(source))
                throw new ArgumentException("The source must not be null or empty.", nameof(source));

            var uri = new Uri(source);
            // IsFile is true only for the file scheme, so http sources are rejected in this
            // overload. The Uri overload below has no such check.
            if (!uri.IsFile || !uri.IsAbsoluteUri)
                throw new ArgumentException("The specified source is not a file.");

            var destinationDir = _storage.GetPath(destination);
            var fileName = Path.GetFileName(uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.Unescaped));
            if (string.IsNullOrEmpty(fileName) || !Path.HasExtension(fileName))
                throw new ArgumentException("Could not extract a file name from the specified source.");

            // The name is only the last path segment, so this overload joins it with plain
            // Path.Combine instead of CombineInFolder.
            return _userJobFactory.GetFileDownloadJob(uri, Path.Combine(destinationDir, fileName), UserJobCreatorInternal.Script) as IFileDownloadJob;
        }

        public IFileDownloadJob Create(Uri source, UserLocation destination)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.GetCurrent, MethodBase.GetCurrentMethod());
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            
            var destinationDir = _storage.GetPath(destination);
            var fileName = Path.GetFileName(source.AbsolutePath);
            if (string.IsNullOrEmpty(fileName) || !Path.HasExtension(fileName))
                throw new ArgumentException("Could not extract a file name from the specified source.");

            return _userJobFactory.GetFileDownloadJob(source, Path.Combine(destinationDir, fileName), UserJobCreatorInternal.Script) as IFileDownloadJob;
        }
    }
}
