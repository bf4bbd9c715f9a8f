/*
 * Builds the core configuration by loading a settings XML from local data into the injected
 * configuration object and making sure a user storage directory is set. It then tries to create
 * the log directory. On two hardware bases it forces the storage path, and only when no settings
 * file existed does it apply a fixed set of defaults. The same configuration instance passed to
 * the constructor is mutated and returned, so any other holder of that object sees the results.
 */
using System;
using System.IO;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using IPathHelper = Torverex.Base.Utils.IPathHelper;

namespace SympholightCore.AppConfiguration
{
    public class SympholightConfigurationBuilder : ISympholightConfigurationBuilder
    {
        private readonly IPathHelper _pathHelper;
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly IPlatformInformation _platformInformation;
        /// <summary>
        /// Read once in the constructor, so Build uses the platform's log directory as it was at
        /// construction time.
        /// </summary>
        private readonly string _logDirectory;

        public SympholightConfigurationBuilder(IPathHelper pathHelper, ISympholightConfigurationInternal configuration, IPlatformInformation platformInformation)
        {
            if (pathHelper == null)
            {
                throw new ArgumentNullException("pathHelper");
            }
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            if (platformInformation == null)
            {
                throw new ArgumentNullException("platformInformation");
            }

            _pathHelper = pathHelper;
            _configuration = configuration;
            _platformInformation = platformInformation;
            _logDirectory = platformInformation.LogDirectory;
        }

        /// <summary>
        /// Loads the core settings and applies platform specific defaults
        /// </summary>
        public ISympholightConfigurationInternal Build()
        {
            // Load the Core application settings.
            string settingsFile = _pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CoreSettings.xml");
            _pathHelper.UpdateSettingsFile("CoreSettings.xml");
            // Stays true unless the settings file is opened, and gates the hardware defaults below
            // so values loaded from an existing file are not overwritten.
            bool isInitialSettingsFile = true;
            if (File.Exists(settingsFile))
            {
                using (FileStream fs = new FileInfo(settingsFile).OpenRead())
                {
                    isInitialSettingsFile = false;
                    // Copies the parsed values onto the injected instance rather than replacing
                    // it, so existing references to the configuration pick up the loaded settings.
                    PropertyCopyExtension.CopyPropertiesFrom(_configuration, SympholightConfiguration.FromXml(fs));
                    // A file that leaves the storage path null or empty falls back to the
                    // unversioned "userstorage" folder under local data.
                    if (string.IsNullOrEmpty(_configuration.UserStorageDirectory))
                    {
                        _configuration.UserStorageDirectory = _pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.None, "userstorage");
                    }
                }
            }
            else
            {
                _configuration.UserStorageDirectory = _pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.None, "userstorage");
            }

            // Any failure here is swallowed, so Build still returns the configuration even when
            // logging has nowhere to write.
            try
            {
                if (!Directory.Exists(_logDirectory))
                {
                    Directory.CreateDirectory(_logDirectory);
                }
            }
            catch (Exception)
            {
                // No log directory? Better than crashing on setup.
            }

            // Each recognised hardware base resets the storage path regardless of the file, so a
            // custom path loaded from XML is replaced by the default one.
            if (SympholightHardwareBase.SymplCoreS == _platformInformation.HardwareBase)
            {
                _configuration.UserStorageDirectory = _pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.None, "userstorage");

                if (isInitialSettingsFile)
                {
                    _configuration.WebserverPort = 80;
                    _configuration.IsAutoRestoreProjectEnabled = true;
                    _configuration.IsAutomaticNodeReplacementEnabled = false;
                    _configuration.LogDebugToFile = false;
                    _configuration.EnableRestHttp = true;
                    _configuration.EnableRestHttps = false;
                    _configuration.SacnLocalInterface = "eth0";

                    // The name is only replaced while it still equals this exact literal, so a
                    // name set by the user is kept.
                    if (_configuration.Name == "%u (%h)")
                    {
                        _configuration.Name = "Lumaro SYMPL Core S";
                    }
                }
            }
            else if (SympholightHardwareBase.SymplCoreM == _platformInformation.HardwareBase)
            {
                _configuration.UserStorageDirectory = _pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.None, "userstorage");

                if (isInitialSettingsFile)
                {
                    _configuration.WebserverPort = 80;
                    _configuration.IsAutoRestoreProjectEnabled = true;
                    _configuration.IsAutomaticNodeReplacementEnabled = false;
                    _configuration.LogDebugToFile = false;
                    _configuration.EnableRestHttp = true;
                    _configuration.EnableRestHttps = false;
                    _configuration.SacnLocalInterface = "eth0";

                    if (_configuration.Name == "%u (%h)")
                    {
                        _configuration.Name = "Lumaro SYMPL Core M";
                    }
                }
            }

            return _configuration;
        }
    }
}
