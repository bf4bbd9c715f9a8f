/*
 * These classes implement the scripting contract interfaces by forwarding calls to WSM.K, which
 * the constructors also assign to several provider interfaces, or to a wrapped device. Most
 * members first call WSM.K.CheckMethodLicense with LicenseApi.Client and the current method, so
 * the license check runs before the forwarded call, and its exceptions pass straight to the
 * caller. ENetDeviceWrapper instead lets its operations run only while the device is online.
 * Constructors read their providers from WSM.K once and throw if one is null, so WSM.K must be
 * ready before any wrapper is built. Error messages and parameter names come from StringTable by
 * offset.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using Autofac;

using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Providers;
using Torverex.Contracts.UserAccess;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting
{
    [WRM(LicenseOptions.None)]
    internal sealed class GrandmasterWrapper : IGrandmaster
    {
        public float Opacity
        {
            get
            {
                WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
                return WSM.K.GrandMaster;
            }
            set
            {
                WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
                // Out-of-range values are clamped before they are stored: 150 becomes 100 and -5
                // becomes 0.
                float newValue = value;
                newValue = newValue < 0 ? 0 : newValue;
                newValue = newValue > 100 ? 100 : newValue;

                WSM.K.GrandMaster = newValue;
            }
        }
    }


    [WRM(LicenseOptions.None)]
    internal sealed class LoggingWrapper : ILogging
    {
        public int MaxLogEntriesCount
        {
            get
            {
                WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
                return WSM.K.MaxLogEntriesCount;
            }
        }



        /// <summary>
        /// The severity methods differ only in the fixed LogSeverity they pass; Log lets the caller
        /// choose it.
        /// </summary>
        public void Info(string message, bool notify = false)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            WSM.K.Log(message, LogSeverity.Information, notify);
        }

        public void Debug(string message, bool notify = false)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            WSM.K.Log(message, LogSeverity.Debug, notify);
        }

        public void Error(string message, bool notify = false)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            WSM.K.Log(message, LogSeverity.Error, notify);
        }

        public void Fatal(string message, bool notify = false)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            WSM.K.Log(message, LogSeverity.Fatal, notify);
        }

        public void Warn(string message, bool notify = false)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            WSM.K.Log(message, LogSeverity.Warning, notify);
        }

        public void Log(string message, LogSeverity severity = LogSeverity.Information, bool notify = false)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            WSM.K.Log(message, severity, notify);
        }

        public ILogEntry[] GetLogs()
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            // ToArray gives the caller its own array, so entries logged later do not appear in a
            // result already returned.
            return WSM.K.GetEvents().ToArray();
        }

        public ILogEntry[] GetLogsBySeverity(LogSeverityFilter severityFilter)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            return WSM.K.GetEvents(severityFilter).ToArray();
        }
    }


    /// <summary>
    /// Instead of a license method check, every operation here except ControllerInfo first requires
    /// the device to report itself online. ControllerInfo is read through an IDevice cast, so the
    /// wrapped object must also implement IDevice, or the cast throws InvalidCastException.
    /// </summary>
    [WRM(LicenseOptions.None)]
    internal sealed class ENetDeviceWrapper : IENetDevice
    {
        private readonly IENetDevice _enetDevice;
        internal ENetDeviceWrapper(IENetDevice enetDevice)
        {
            // A null device is rejected here, so the members below use _enetDevice without further
            // null checks.
            _enetDevice = enetDevice ?? throw new ArgumentNullException(StringTable.Get(905));
        }


        public IControllerInfo ControllerInfo
        {
            get
            {
                return ((IDevice)_enetDevice).ControllerInfo;
            }
        }

        public void UpdateFirmware(string pathToFirmware)
        {
            CheckOfflineLicense();
            _enetDevice.UpdateFirmware(pathToFirmware);
        }

        public void UploadFile(string pathToSourceFile, string targetFileName, ENetRunlevel requiredRunlevel, bool retryOnError)
        {
            CheckOfflineLicense();
            _enetDevice.UploadFile(pathToSourceFile, targetFileName, requiredRunlevel, retryOnError);
        }

        public void GoToBootloaderMode()
        {
            CheckOfflineLicense();
            _enetDevice.GoToBootloaderMode();
        }

        public void GoToApplicationMode()
        {
            CheckOfflineLicense();
            _enetDevice.GoToApplicationMode();
        }

        public void Restart()
        {
            CheckOfflineLicense();
            _enetDevice.Restart();
        }


        /// <summary>
        /// When ControllerInfo.IsOnline is false, this throws DeviceOfflineException with the
        /// controller's display name between two table strings, and the device call that follows
        /// never runs.
        /// </summary>
        private void CheckOfflineLicense()
        {
            if(!((IDevice)_enetDevice).ControllerInfo.IsOnline)
                throw new DeviceOfflineException(StringTable.Get(809) +((IDevice)_enetDevice)?.ControllerInfo?.DisplayName+ StringTable.Get(878));
        }

    }



    /// <summary>
    /// Builds file download jobs. Each Create checks the method license and validates its
    /// arguments, then resolves the destination folder through GetPath. It passes source, target
    /// path and UserJobCreatorInternal.Api to the job factory.
    /// </summary>
    internal sealed class FileDownloadWrapper : IFileDownload
    {
        private readonly IUserStorage _userStorage;
        private readonly IUserJobFactory _userJobFactory;

        /// <summary>
        /// Both dependencies come from WSM.K; a null is reported as NullReferenceException at
        /// construction instead of on first use.
        /// </summary>
        internal FileDownloadWrapper()
        {
            _userStorage = WSM.K;
            _userJobFactory = WSM.K;

            if(_userStorage == null)
                throw new NullReferenceException(StringTable.Get(1296));

            if(_userJobFactory == null)
                throw new NullReferenceException(StringTable.Get(1365));

        }

        #region IFileDownload impl

        /// <summary>
        /// After the empty check, the string is parsed with new Uri, so a relative or malformed
        /// address throws from that constructor. The target path goes through CombineInFolder.
        /// </summary>
        public IFileDownloadJob Create(string source, UserLocation destination, string fileName)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            if(string.IsNullOrEmpty(source))
                throw new ArgumentException(StringTable.Get(926), StringTable.Get(1001));

            if(string.IsNullOrEmpty(fileName))
                throw new ArgumentException(StringTable.Get(1014), StringTable.Get(1095));

            // The as cast yields null if the factory's job does not implement IFileDownloadJob.
            return (_userJobFactory.GetFileDownloadJob(new Uri(source), CombineInFolder(_userStorage.GetPath(destination), fileName),UserJobCreatorInternal.Api) as IFileDownloadJob);
        }


        public IFileDownloadJob Create(Uri source, UserLocation destination, string fileName)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            if(source == null)
                throw new ArgumentNullException(StringTable.Get(1001));


            if(string.IsNullOrEmpty(fileName))
                throw new ArgumentException(StringTable.Get(1014), StringTable.Get(1095));

            return (_userJobFactory.GetFileDownloadJob(source, CombineInFolder(_userStorage.GetPath(destination), fileName), UserJobCreatorInternal.Api) as IFileDownloadJob);
        }

        /// <summary>
        /// Only absolute file URIs are accepted. The target keeps the source's own file name, which
        /// must have an extension.
        /// </summary>
        public IFileDownloadJob Create(string source, UserLocation destination)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            if(string.IsNullOrEmpty(source))
                throw new ArgumentException(StringTable.Get(926), StringTable.Get(1001));



            var pathUri = new Uri(source);
            if(!pathUri.IsFile || !pathUri.IsAbsoluteUri)
                throw new ArgumentException(StringTable.Get(1112));


            var destinationFolder = _userStorage.GetPath(destination);
            var filename = Path.GetFileName(pathUri.GetComponents(UriComponents.AbsoluteUri, UriFormat.Unescaped));
            if(string.IsNullOrEmpty(filename) || !Path.HasExtension(filename))
                throw new ArgumentException(StringTable.Get(1183));



            return (_userJobFactory.GetFileDownloadJob(pathUri, Path.Combine(destinationFolder, filename), UserJobCreatorInternal.Api) as IFileDownloadJob);
        }


        public IFileDownloadJob Create(Uri source, UserLocation destination)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            if(source == null)
                throw new ArgumentNullException(StringTable.Get(1001));

            var destinationFolder = _userStorage.GetPath(destination);

            var filename = Path.GetFileName(source.AbsolutePath);

            if(string.IsNullOrEmpty(filename) || !Path.HasExtension(filename))
                throw new ArgumentException(StringTable.Get(1183));

            return (_userJobFactory.GetFileDownloadJob(source, Path.Combine(destinationFolder, filename), UserJobCreatorInternal.Api) as IFileDownloadJob);
        }

        /// <summary>
        /// Combines the folder and the file name and requires the result to stay inside the folder.
        /// </summary>
        private static string CombineInFolder(string folder, string fileName)
        {
            // Both paths are normalized with GetFullPath, so ".." segments are resolved before the
            // comparison. For folder C:\Data and fileName ..\x.mp4, full is C:\x.mp4, which lacks
            // the prefix C:\Data\ and is rejected.
            var root = Path.GetFullPath(folder);
            // The trailing separator keeps a sibling path such as C:\Data2\x.mp4 from matching the
            // prefix of C:\Data.
            var prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(root, fileName));
            // The comparison ignores case. A rooted fileName replaces root in Path.Combine and is
            // likewise rejected unless it lies inside the folder.
            if(!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The file name must resolve to a path inside the storage folder.", StringTable.Get(1095));
            return full;
        }
    }
    #endregion


    /// <summary>
    /// The three dependencies come from WSM.K, and the constructor throws NullReferenceException
    /// for the first one that is null.
    /// </summary>
    [WRM(LicenseOptions.HasContent)]
    internal sealed class MediaLibraryWrapper : IMediaLibrary
    {
        private readonly IMediaLibraryProvider _mediaLibraryProvider;
        private readonly IDesignTimeContentProvider _designTimeContentProvider;
        private readonly IUserJobFactory _userJobFactory;

        internal MediaLibraryWrapper()
        {
            _mediaLibraryProvider = WSM.K;
            if(_mediaLibraryProvider == null)
                throw new NullReferenceException(StringTable.Get(1770));

            _designTimeContentProvider = WSM.K;
            if(_designTimeContentProvider == null)
                throw new NullReferenceException(StringTable.Get(1857));

            _userJobFactory = WSM.K;
            if(_userJobFactory == null)
                throw new NullReferenceException(StringTable.Get(1365));


        }

        public IEncodingParameters CreateEncodingParameters()
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            return new GSM();
        }

        public IEncodingParameters CreateEncodingParameters(int width, int height, int bitRate)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            return new GSM(width, height, bitRate);
        }


        /// <summary>
        /// Items and ItemsTree both return new arrays ordered by DisplayName.
        /// </summary>
        public IMediaLibraryItem[] Items
        {
            get
            {
                WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
                return _mediaLibraryProvider.Items.OrderBy(i => i.DisplayName).Cast<IMediaLibraryItem>().ToArray();
            }
        }


        public IMediaLibraryItem[] ItemsTree
        {
            get
            {
                WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
                return _mediaLibraryProvider.ItemTree.OrderBy(i => i.DisplayName).Cast<IMediaLibraryItem>().ToArray();
            }
        }



        /// <summary>
        /// Guid.Empty is rejected as an argument error. An unknown id returns false instead of
        /// throwing, and true means Remove was called.
        /// </summary>
        public bool TryRemoveMediaLibraryItem(Guid id)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            if(id == Guid.Empty)
                throw new ArgumentException(StringTable.Get(1440), StringTable.Get(1511));

            if(_mediaLibraryProvider.Contains(id))
            {
                _mediaLibraryProvider.Remove(id);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns true if the given id has any dependent content in the currently loaded content.
        /// </summary>
        public bool IsItemInUse(Guid id)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            if(id == Guid.Empty)
                throw new ArgumentException(StringTable.Get(1440), StringTable.Get(1511));

            // The && short-circuits, so an id not in the library returns false without asking the
            // design-time provider.
            return _mediaLibraryProvider.Contains(id) && _designTimeContentProvider.IsInUse(id);
        }

        #region IMediaLibrary Impl




        /// <summary>
        /// Adds a video to the media library.
        /// </summary>
        /// <param name="name">Name to give the video in the media library.</param>
        /// <param name="sourceFilename">Path to the source. This will typically be a path obtained from IFileDownload.Create.</param>
        /// <param name="sourceLocation">Source location (NetWork etc. see <see>UserLocation</see></param>
        /// <param name="mediaLibraryPath">subfolder to store video in e.g. SalesDemo/MyVideos</param>
        /// <returns>An IImportJob instance that can be used to monitor the status of the import job</returns>
        public IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            // Passes null encoding parameters; the overload then runs the license check a second
            // time with its own method.
            return CreateImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryPath, null);
        }

        /// <summary>
        /// Adds a video to the media library.
        /// </summary>
        /// <param name="name">Name to give the video in the media library.</param>
        /// <param name="sourceFilename">Path to the source. This will typically be a path obtained from IFileDownload.Create.</param>
        /// <param name="mediaLibraryPath">subfolder to store video in e.g. SalesDemo/MyVideos</param>
        /// <param name="encodingParameters">Custom encoding parameters</param>
        /// <returns>An IImportJob instance that can be used to monitor the status of the import job</returns>
        public IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath, IEncodingParameters encodingParameters)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            // Source file name and library path must be non-empty; name and encodingParameters go
            // to the factory as given.
            if(string.IsNullOrEmpty(sourceFilename))
                throw new ArgumentException(StringTable.Get(1516), StringTable.Get(1609));

            if(string.IsNullOrEmpty(mediaLibraryPath))
                throw new ArgumentException(StringTable.Get(1638), StringTable.Get(1737));


            return _userJobFactory.GetImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryPath, encodingParameters, UserJobCreatorInternal.Api);
        }
        #endregion

    }





    /// <summary>
    /// Forwards mutex group commands to the runtime content provider by numeric id. Every public
    /// member checks the license, and all but GetMutexGroups look up the group through
    /// GetMutexGroup.
    /// </summary>
    [WRM(LicenseOptions.MutexGroups)]
    internal sealed class MutexGroupsWrapper : Torverex.Contracts.Content.IMutexGroups
    {
        private readonly IRuntimeContentProvider _runtimeContentProvider;


        internal MutexGroupsWrapper()
        {
            _runtimeContentProvider = WSM.K;
            // A missing provider is reported as ArgumentNullException at construction.
            if(_runtimeContentProvider == null)
                throw new ArgumentNullException(StringTable.Get(1954));

        }


        #region IMutexGroupJob Impl
        public IMutexGroup[] GetMutexGroups()
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            // Returns a new array of the provider's current groups.
            return _runtimeContentProvider.MutexGroups.ToArray();
        }


        public IMutexGroup GetMutexGroupBy(int mutexGroupId)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            return GetMutexGroup(mutexGroupId);
        }

        public void Play(int mutexGroupId)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).Play();
        }

        public void Stop(int mutexGroupId)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).Stop();
        }

        public void Pause(int mutexGroupId)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).Pause();
        }

        public void Resume(int mutexGroupId)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            // Resume maps to the group's Continue method.
            GetMutexGroup(mutexGroupId).Continue();
        }

        public void NextSequence(int mutexGroupId)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).NextSequence();
        }


        public void PreviousSequence(int mutexGroupId)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).PreviousSequence();
        }

        #endregion IMutexGroupJob Impl


        /// <summary>
        /// Shared lookup for the id-based members. It runs its own license check, so each of those
        /// members checks twice. An unknown id raises MutexGroupNotFoundException with the id
        /// formatted into the message, so callers never receive null.
        /// </summary>
        private IMutexGroup GetMutexGroup(int mutexGroupId)
        {
            WSM.K.CheckMethodLicense(LicenseApi.Client, MethodBase.GetCurrentMethod());
            var mg = _runtimeContentProvider.GetMutexGroup(mutexGroupId);
            if(mg == null)
            {
                throw new MutexGroupNotFoundException(string.Format(ISM.MutexGroupNotFoundException, mutexGroupId));
            }

            return mg;
        }

    }




}
