/*
 * Exposes the media library to scripts: listing items, removing them, checking whether they are in
 * use, and creating encoding parameters and video import jobs. The constructor reads three
 * services from ScriptServiceLocator and stops if any is missing, so the locator must be populated
 * before a script asks for this class. Every public member first runs a license check for itself
 * through the same locator, then reads from or forwards to the captured providers. Import jobs are
 * built by the user job factory, not here.
 */
using System;
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Content;
using Torverex.Contracts.Providers;
using Torverex.Contracts.UserAccess;
using Torverex.Sympholight.Scripting.Api;
using Torverex.Sympholight.Scripting.Management;
using License.Attributes;
using Torverex.Contracts.Internal.Content;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Providers
{
    [ScriptLicense(LicenseOptions.LicensedContent)]
    internal sealed class MediaLibrary : IMediaLibrary
    {
        /// <summary>
        /// Assigned only in the constructor, so an existing instance keeps the services it was
        /// built with even if the locator later changes.
        /// </summary>
        private readonly IMediaLibraryProvider _mediaLibrary;
        private readonly IDesignTimeContentProvider _designTimeContentProvider;
        private readonly Contracts.Internal.UserAccess.IUserJobFactory _userJobFactory;

        internal MediaLibrary()
        {
            _mediaLibrary = ScriptServiceLocator.MediaLibraryProvider;
            // Each service is checked right after it is read, so the exception message names the
            // first one that is missing.
            if (_mediaLibrary == null) throw new NullReferenceException(@"The IMediaLibraryProvider must not be null.");

            _designTimeContentProvider = ScriptServiceLocator.DesignTimeContentProvider;
            if (_designTimeContentProvider == null)
                throw new NullReferenceException(@"The IDesignTimeContentProvider must not be null.");

            _userJobFactory = ScriptServiceLocator.UserJobFactory;
            if (_userJobFactory == null) throw new NullReferenceException(@"The IUserJobFactory must not be null.");
        }

        public IEncodingParameters CreateEncodingParameters()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            return new EncodingParameters();
        }

        public IEncodingParameters CreateEncodingParameters(int width, int height, int bitRate)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            return new EncodingParameters(width, height, bitRate);
        }

        public IMediaLibraryItem[] Items
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

                // A provider item that does not implement IMediaLibraryItem makes Cast throw
                // InvalidCastException once ToArray enumerates. A new array is built on each read.
                return _mediaLibrary.Items.OrderBy(item => item.DisplayName).Cast<IMediaLibraryItem>().ToArray();
            }
        }

        public IMediaLibraryItem[] ItemsTree
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

                // Uses the same ordering and cast as Items, but over the provider's ItemTree; only
                // the sequence that ItemTree returns is reordered.
                return _mediaLibrary.ItemTree.OrderBy(item => item.DisplayName).Cast<IMediaLibraryItem>().ToArray();
            }
        }

        public bool TryRemoveMediaLibraryItem(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            if (id == Guid.Empty) throw new ArgumentException(@"The specified id must not be empty.", nameof(id));

            // An unknown id yields false rather than an exception; only Guid.Empty is rejected
            // outright.
            if (!_mediaLibrary.Contains(id))
                return false;

            _mediaLibrary.Remove(id);
            return true;
        }

        public bool IsItemInUse(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            if (id == Guid.Empty) throw new ArgumentException(@"The specified id must not be empty.", nameof(id));

            // The && short-circuits, so an id that is not in the library returns false without
            // asking the design-time provider.
            return _mediaLibrary.Contains(id) && _designTimeContentProvider.IsInUse(id);
        }

        public IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            // Passes null encoding parameters. This overload and the five-argument one each run
            // their own license check, so a call here is checked twice.
            return CreateImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryPath, null);
        }

        public IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath, IEncodingParameters encodingParameters)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            // name and sourceLocation are not validated here and reach the factory as given.
            if (string.IsNullOrEmpty(sourceFilename)) throw new ArgumentException(@"The source filename must not be null or empty.", nameof(sourceFilename));

            if (string.IsNullOrEmpty(mediaLibraryPath)) throw new ArgumentException(@"The media library path must not be null or empty.", nameof(mediaLibraryPath));

            // The job is tagged with UserJobCreatorInternal.Script as its creator.
            return _userJobFactory.GetImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryPath, encodingParameters, Torverex.Contracts.Internal.UserAccess.UserJobCreatorInternal.Script);
        }
    }
}
