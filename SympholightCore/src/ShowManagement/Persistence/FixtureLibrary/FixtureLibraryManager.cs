/*
 * Keeps a single imported fixture library file at a fixed local path and keeps the system model's
 * fixture device types in step with it. Importing from a zip entry or a stream overwrites that
 * file, re-registers all fixture device types and raises LibraryImported. ImportDefaultLibrary
 * reverts through LibraryMerger when a custom library was loaded. The _isCustomLibraryLoaded flag
 * links these calls, while export and GetFixtureLibrary depend on the system model reporting
 * custom fixtures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence.FixtureLibrary;
using Torverex.Devices.Contracts.Internal.Configuration;
using Ionic.Zip;
using SympholightCore.AppConfiguration;

namespace SympholightCore.ShowManagement.Persistence.FixtureLibrary
{
    public sealed class FixtureLibraryManager : IFixtureLibraryManager
    {
        public const string FixtureLibraryFileName = "ImportedFixtureLibrary.xml";
        private readonly ISystemModel _systemModel;
        private readonly IFixtureDeviceTypeRegistration _fixtureDeviceTypeRegistration;
        private readonly string _libraryPath;
        private readonly IPathHelper _pathHelper;
        /// <summary>
        /// Set only by a successful custom import on this instance, and it gates
        /// ImportDefaultLibrary. It starts false even when the library file already exists.
        /// </summary>
        private bool _isCustomLibraryLoaded;

        internal FixtureLibraryManager(IPathHelper pathHelper, ISystemModel systemModel, IFixtureDeviceTypeRegistration fixtureDeviceTypeRegistration)
        {
            _systemModel = systemModel;
            _fixtureDeviceTypeRegistration = fixtureDeviceTypeRegistration;
            _pathHelper = pathHelper;
            // Both import paths write to this path, and GetFixtureLibrary reads from it.
            _libraryPath = pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, FixtureLibraryFileName);
            _isCustomLibraryLoaded = false;
        }

        /// <summary>
        /// This comes from the system model, not from _isCustomLibraryLoaded, so the two can
        /// differ.
        /// </summary>
        public bool UsesCustomLibrary => _systemModel.ContainsCustomFixtures;

        public event EventHandler LibraryImported;

        public bool ImportFromFile(ZipFile zipFile)
        {
            // If the configured path yields no file name, nothing is imported and false is
            // returned.
            var fileName = Path.GetFileName(_libraryPath);
            if (string.IsNullOrEmpty(fileName))
                return false;

            foreach (var zipFileEntry in zipFile.Entries)
            {
                // This is a case-sensitive substring match, so "shows/ImportedFixtureLibrary.xml"
                // matches. Only the first matching entry is used.
                if (zipFileEntry.FileName.Contains(fileName))
                {
                    using (var stream = new FileInfo(_libraryPath).Create())
                    {
                        zipFileEntry.Extract(stream);
                    }
                    // Order: re-register types from the new file, notify listeners, then mark the
                    // custom library as loaded.
                    UpdateSystemModelTypes();
                    LibraryImported?.Invoke(this, EventArgs.Empty);
                    _isCustomLibraryLoaded = true;
                    return true;
                }
            }
            // When the archive has no library, this falls back to the default, which does nothing
            // unless a custom library is currently loaded. The result is true either way.
            ImportDefaultLibrary();
            return true;
        }

        public void ImportDefaultLibrary()
        {
            if (_isCustomLibraryLoaded)
            {
                // A LibraryMerger result other than Success passes loadNotMerged = true to the
                // registration.
                var exitCode = LibraryMerger.ImportLasLibrary(_pathHelper);
                UpdateSystemModelTypes(exitCode != LibraryMerger.ExitCode.Success);
                LibraryImported?.Invoke(this, EventArgs.Empty);
                _isCustomLibraryLoaded = false;
            }
        }

        /// <summary>
        /// Copies from the stream's current position to its end, overwriting the library file.
        /// </summary>
        public void ImportFromStream(Stream libraryStream)
        {
            using (var stream = new FileInfo(_libraryPath).Create())
            {
                libraryStream.CopyTo(stream);
            }
            UpdateSystemModelTypes();
            LibraryImported?.Invoke(this, EventArgs.Empty);
            _isCustomLibraryLoaded = true;
        }

        public void ExportToFile(ref Dictionary<string, Stream> media)
        {
            using (var fixtureLibrary = GetFixtureLibrary())
            {
                // Nothing is added when there is no custom library, no file, or an empty file.
                if (fixtureLibrary != null && fixtureLibrary.Length > 0)
                {
                    MemoryStream memStream = new MemoryStream();
                    fixtureLibrary.CopyTo(memStream);
                    memStream.Seek(0, SeekOrigin.Begin);
                    // Dictionary.Add throws if media already holds an entry with this name.
                    if (fixtureLibrary.Name != null) media.Add(FixtureLibraryFileName, memStream);
                }
            }
        }

        /// <summary>
        /// Unlike ImportFromFile, the entry name must equal FixtureLibraryFileName ignoring case.
        /// Returns null when no entry matches.
        /// </summary>
        public Stream GetFixtureLibrary(ZipFile zipFile)
        {
            Stream libraryStream = null;
            foreach (var zipFileEntry in zipFile.Entries)
            {
                if (string.Equals(zipFileEntry.FileName, FixtureLibraryFileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    libraryStream = new MemoryStream();
                    // The returned stream is rewound to its start after extraction.
                    zipFileEntry.Extract(libraryStream);
                    libraryStream.Seek(0, SeekOrigin.Begin);
                    break;
                }
            }
            return libraryStream;
        }

        /// <summary>
        /// Returns null unless UsesCustomLibrary is true and the file exists. The caller owns the
        /// returned stream, and the file stays open to other readers.
        /// </summary>
        public FileStream GetFixtureLibrary()
        {
            FileStream fileStream = null;
            if (UsesCustomLibrary && File.Exists(_libraryPath))
            {
                fileStream = new FileStream(_libraryPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                fileStream.Seek(0, SeekOrigin.Begin);
            }

            return fileStream;
        }

        /// <summary>
        /// All fixture device types are removed before registering again, so the registered set
        /// holds only what RegisterFixtureDeviceTypes adds now.
        /// </summary>
        private void UpdateSystemModelTypes(bool loadNotMerged = false)
        {
            _systemModel.UnregisterAllFixtureDeviceTypes();
            _fixtureDeviceTypeRegistration.RegisterFixtureDeviceTypes(loadNotMerged);
        }
    }
}
