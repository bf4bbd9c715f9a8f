/*
 * Builds file download jobs for scripts. Each Create overload checks the scripting license,
 * validates its arguments, resolves the target folder for a UserLocation through the user storage,
 * and asks the job factory for a download job tagged as created by scripting. The target path
 * always goes through CombineWithinFolder, which rejects file names that resolve outside that
 * folder. Overloads without a file name take it from the source URI. The factory result is cast
 * with as, so a job of another type comes back as null.
 */
using System;
using System.IO;
using System.Reflection;
using Torverex.Contracts;
using Torverex.Contracts.UserAccess;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.License;
using Torverex.License.Contracts.Internal;

namespace Sympholight.Scripting
{
    internal sealed class FileDownload : IFileDownload
    {
        private readonly IUserStorage myUserStorage;
        private readonly IUserJobFactory myUserJobFactory;

        /// <summary>
        /// Both dependencies come from the shared Component.Instance, and construction fails at
        /// once when either is null rather than on the first Create call.
        /// </summary>
        internal FileDownload()
        {
            myUserStorage = Component.Instance;
            myUserJobFactory = Component.Instance;

            if (myUserStorage == null) throw new NullReferenceException("IUserStorage доступна только в среде проигрывания");
            if (myUserJobFactory == null) throw new NullReferenceException("IUserJobFactory доступна только в среде проигрывания");
        }

        public IFileDownloadJob Create(string source, UserLocation destination, string fileName)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            // A null or empty source is rejected before new Uri is called, but any other string
            // that is not a valid URI still throws UriFormatException from the Uri constructor.
            if (string.IsNullOrEmpty(source)) throw new ArgumentException("Источник не должен быть пустым", nameof(source));
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("Имя файла не должно быть пустым", nameof(fileName));
            return myUserJobFactory.GetFileDownloadJob(new Uri(source), CombineWithinFolder(myUserStorage.GetPath(destination), fileName),
                Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting) as IFileDownloadJob;
        }

        public IFileDownloadJob Create(Uri source, UserLocation destination, string fileName)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            if (source == null) throw new ArgumentNullException(nameof(source));
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("Имя файла не должно быть пустым", nameof(fileName));
            return myUserJobFactory.GetFileDownloadJob(source, CombineWithinFolder(myUserStorage.GetPath(destination), fileName),
                Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting) as IFileDownloadJob;
        }

        /// <summary>
        /// Resolves fileName against folder and throws unless the full result lies inside that
        /// folder, so names such as ..\x.mp4 or a rooted path elsewhere are refused. Example:
        /// folder C:\Media with ..\x.mp4 resolves to C:\x.mp4, which lacks the prefix C:\Media\, so
        /// it throws. An empty folder is checked against the current directory.
        /// </summary>
        private static string CombineWithinFolder(string folder, string fileName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // Appending the separator stops a sibling folder such as C:\Media2 from matching the
            // prefix of C:\Media, and the comparison ignores case.
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Имя файла указывает за пределы папки назначения", nameof(fileName));
            // The returned path is the unresolved combination, not fullPath, and with an empty
            // folder Path.Combine returns fileName alone.
            return Path.Combine(folder, fileName);
        }

        public IFileDownloadJob Create(string source, UserLocation destination)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            if (string.IsNullOrEmpty(source)) throw new ArgumentException("Источник не должен быть пустым", nameof(source));
            var s = new Uri(source);
            // This overload accepts only absolute file: URIs, so a web address has to go through
            // the Uri overload instead.
            if  (!s.IsFile || !s.IsAbsoluteUri ) throw new ArgumentException("Source не является локальным файлом");
            var p = myUserStorage.GetPath(destination);
            // The name comes from the unescaped URI, so %20 in the source becomes a space in the
            // saved name. A result with no extension, such as a folder path, is rejected.
            var f = Path.GetFileName(s.GetComponents(UriComponents.AbsoluteUri, UriFormat.Unescaped));
            if (string.IsNullOrEmpty(f) || !Path.HasExtension(f))
                throw new ArgumentException("Файл не найден по указанному пути");

            return myUserJobFactory.GetFileDownloadJob(s, CombineWithinFolder(p, f),
                    Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting) as IFileDownloadJob;
        }

        public IFileDownloadJob Create(Uri source, UserLocation destination)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            if (source == null) throw new ArgumentNullException(nameof(source));

            var destinationFolder = myUserStorage.GetPath(destination);
            var filename = Path.GetFileName(source.AbsolutePath);
            if (string.IsNullOrEmpty(filename) || !Path.HasExtension(filename))
                throw new ArgumentException("Файл не найден по указанному пути");

            return myUserJobFactory.GetFileDownloadJob(source, CombineWithinFolder(destinationFolder, filename),
                Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Scripting) as IFileDownloadJob;
        }
    }
}
