/*
 * Lets scripts browse the media library, remove items, test whether an item is in use, build
 * encoding settings and start video import jobs. The constructor takes three services from
 * Component.Instance: a media library provider, a design-time content provider and a user job
 * factory. It fails at once if any of them is null. Every public member checks the scripting
 * license before doing anything else. Items are read from the library provider, usage questions go
 * to the design-time provider, and import jobs come from the job factory tagged as created by
 * scripting.
 */
using System;
using System.Linq;
using System.Reflection;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Providers;
using Torverex.License;
using Torverex.License.Contracts.Internal;
using Torverex.Contracts.UserAccess;
using Torverex.Contracts.Internal.UserAccess;

namespace Sympholight.Scripting
{
    [LicenseOptions(LicenseOptions.ScriptingRelease)]
    internal sealed class MediaLibrary : IMediaLibrary
    {
        private readonly IMediaLibraryProvider myMediaLibraryProvider;
        private readonly IDesignTimeContentProvider myDesignTimeContentProvider;
        private readonly IUserJobFactory myUserJobFactory;

        internal MediaLibrary()
        {
            myMediaLibraryProvider = Component.Instance;
            if (myMediaLibraryProvider == null) throw new NullReferenceException("myMediaLibraryProvider");
            myDesignTimeContentProvider = Component.Instance;
            if (myDesignTimeContentProvider == null) throw new NullReferenceException("myDesignTimeContentProvider");
            myUserJobFactory = Component.Instance;
            if (myUserJobFactory == null) throw new NullReferenceException("IUserJobFactory доступна только в среде проигрывания");
        }

        #region Items

        /// <summary>
        /// Each call builds a new array ordered by DisplayName. Items and ItemsTree differ only in
        /// which provider collection they read.
        /// </summary>
        public IMediaLibraryItem[] Items
        {
            get
            {
                Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return myMediaLibraryProvider.Items.OrderBy(o => o.DisplayName).Cast<IMediaLibraryItem>().ToArray();
            }
        }

        public IMediaLibraryItem[] ItemsTree
        {
            get
            {
                Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return myMediaLibraryProvider.ItemTree.OrderBy(o => o.DisplayName).Cast<IMediaLibraryItem>().ToArray();
            }
        }

        #endregion Items

        #region Public Methods

        #region TryRemoveMediaLibraryItem

        /// <summary>
        /// Returns false without error for an id the provider does not contain, and true after
        /// removing one it does contain. Guid.Empty is treated as invalid input and throws instead.
        /// </summary>
        public bool TryRemoveMediaLibraryItem(Guid id)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            if (id == Guid.Empty)
                throw new ArgumentException("MediaLibraryItem.Id не должен быть пустым", nameof(id));

            if (myMediaLibraryProvider.Contains(id))
            {
                myMediaLibraryProvider.Remove(id);
                return true;
            }

            return false;
        }

        #endregion TryRemoveMediaLibraryItem

        #region IsItemInUse

        /// <summary>
        /// Use this method to determine if an item is in use within another portion of your show.
        /// </summary>
        public bool IsItemInUse(Guid id)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());

            if (id == Guid.Empty)
                throw new ArgumentException("MediaLibraryItem.Id не должен быть пустым", nameof(id));

            // The && short-circuits, so an id missing from the library returns false without
            // asking the design-time provider.
            return myMediaLibraryProvider.Contains(id) && myDesignTimeContentProvider.IsInUse(id);
        }

        #endregion IsItemInUse

        #region CreateEncodingParameters

        /// <summary>
        /// Each call creates a fresh EncodingParameters, and this class passes width, height and
        /// bitRate through without any checks.
        /// </summary>
        public IEncodingParameters CreateEncodingParameters()
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return new EncodingParameters();
        }

        public IEncodingParameters CreateEncodingParameters(int width, int height, int bitRate)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return new EncodingParameters(width, height, bitRate);
        }

        #endregion CreateEncodingParameters

        #region ImportVideoAsync

        /// <summary>
        /// Delegates to the overload below with null encoding parameters, so the license check runs
        /// twice on this path.
        /// </summary>
        public IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return CreateImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryPath, null);
        }

        public IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath,
                                                    IEncodingParameters encodingParameters)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Only sourceFilename and mediaLibraryPath are checked for null or empty; name,
            // sourceLocation and encodingParameters go to the factory as given.
            if (string.IsNullOrEmpty(sourceFilename))
                throw new ArgumentException("Имя исходного файла не должно быть пустым", nameof(sourceFilename));

            if (string.IsNullOrEmpty(mediaLibraryPath))
                throw new ArgumentException("Путь в медиатеке не должен быть пустым", nameof(mediaLibraryPath));

            return myUserJobFactory.GetImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryPath, encodingParameters, UserJobCreatorInternal.Scripting);
        }
        #endregion ImportVideoAsync

        #endregion Public Methods
    }
}
