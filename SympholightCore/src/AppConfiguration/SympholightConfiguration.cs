using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Astronomy;

namespace SympholightCore.AppConfiguration
{
    /// <summary>
    /// The core settings (CoreSettings.xml). One instance is shared by the container; the
    /// <see cref="SympholightConfigurationBuilder"/> copies the saved values into it. Every change
    /// raises PropertyChanged and ConfigurationChanged.
    /// </summary>
    [Serializable]
    [XmlRoot("SympholightConfiguration")]
    public class SympholightConfiguration : ISympholightConfigurationInternal, ISympholightConfiguration
    {
        #region Fields
        private List<string> _disabledEnetIpAddresses = new List<string>();
        private List<string> _enabledEnetIpAddresses = new List<string>();
        private string _dataHubServer;
        private string _dataHubUsername;
        private string _dataHubPassword;
        private bool _artNetEnabled;
        private bool _artNetSync;
        private bool _artNetUseOptimizedTiming;
        private string _artNetDefaultInterface;
        private List<string> _artNetMacAllowList = new List<string>();
        private List<string> _artNetMacDenyList = new List<string>();
        private List<string> _artNetIpAllowList = new List<string>();
        private List<string> _artNetIpDenyList = new List<string>();
        private bool _sacnEnabled;
        private bool _sacnUseOptimizedTiming;
        private string _sacnLocalInterface;
        private string _name = "%u (%h)";
        private bool _extendedMultiThreading;
        private int _minimumRenderedFunctionsPerCore = 1;
        private int _maximumRenderedFunctionsPerCore = 1;
        private bool _usesNewEngine;
        private string _databaseAddress;
        private string _databasePassword;
        private int _databasePort;
        private bool _databaseUseSsl;
        private Guid _instanceId;
        private byte _engineFps = 25;
        private bool _isWebserverEnabled = true;
        private string _webserverIpAddress;
        private int _webserverPort = 8081;
        private string _username = "admin";
        private string _password;
        private bool _enableRestHttp = true;
        private bool _enableRestHttps;
        private bool _useOwnSslCertificate;
        private string _sslCertificateFilename;
        private string _sslCertificatePassword;
        private bool _isAutoRestoreProjectEnabled;
        private int _autoSaveInterval;
        private AstronomicEvent _defaultAstronomicEvent = AstronomicDefaults.AstronomicEvent;
        private Twilight _defaultAstronomicTwilight = AstronomicDefaults.Twilight;
        private string _defaultAstronomicLocationName = AstronomicDefaults.LocationName;
        private string _defaultAstronomicLocationCountry = AstronomicDefaults.LocationCountry;
        private long _defaultAstronomicLatitudeDegrees = AstronomicDefaults.LatitudeDegrees;
        private long _defaultAstronomicLatitudeMinutes = AstronomicDefaults.LatitudeMinutes;
        private LatitudeSign _defaultAstronomicLatitudeSign = AstronomicDefaults.LatitudeSign;
        private long _defaultAstronomicLongitudeDegrees = AstronomicDefaults.LongitudeDegrees;
        private long _defaultAstronomicLongitudeMinutes = AstronomicDefaults.LongitudeMinutes;
        private LongitudeSign _defaultAstronomicLongitudeSign = AstronomicDefaults.LongitudeSign;
        private long _defaultAstronomicTimeOffset = AstronomicDefaults.TimeOffset;
        private long _defaultAstronomicLatestStartOffset = AstronomicDefaults.LatestStartOffset;
        private string _defaultAstronomicTimeZoneStandardName = AstronomicDefaults.TimeZoneStandardName;
        private string _defaultAstronomicTimeZoneDisplayName = AstronomicDefaults.TimeZoneDisplayName;
        private string _defaultAstronomicTimeZoneDayLightName = AstronomicDefaults.TimeZoneDayLightName;
        private int _maximumLogFileAge = 30;
        private int _timezoneIndex;
        private bool _cooperationEnabled;
        private bool _logDebugToFile;
        private string _ntpServer;
        private string _dataCollectionConfiguration;
        private bool _isBackupEnabled;
        private bool _isBackupMaster;
        private int _backupPort;
        private string _backupProjectFilePath;
        private string _backupPartnerAddress;
        private bool _isAvailableControllersIdentifyModeEnabled;
        private string _userStorageDirectory;
        private bool _isAutomaticNodeReplacementEnabled;
        private bool _isEbusDebuggingEnabled;
        private bool _isStaticFileHostingEnabled;
        private int _staticFileWebserverPort = 8080;
        private string _staticFileWebserverUsername;
        private string _staticFileWebserverPassword;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ConfigurationChanged;
        #endregion

        #region Properties
        public List<string> DisabledEnetIpAddresses
        {
            get { return _disabledEnetIpAddresses; }
            set { SetValue(ref _disabledEnetIpAddresses, value); }
        }

        public List<string> EnabledEnetIpAddresses
        {
            get { return _enabledEnetIpAddresses; }
            set { SetValue(ref _enabledEnetIpAddresses, value); }
        }

        public string DataHubServer
        {
            get { return _dataHubServer; }
            set { SetValue(ref _dataHubServer, value); }
        }

        public string DataHubUsername
        {
            get { return _dataHubUsername; }
            set { SetValue(ref _dataHubUsername, value); }
        }

        public string DataHubPassword
        {
            get { return _dataHubPassword; }
            set { SetValue(ref _dataHubPassword, value); }
        }

        public bool ArtNetEnabled
        {
            get { return _artNetEnabled; }
            set { SetValue(ref _artNetEnabled, value); }
        }

        public bool ArtNetSync
        {
            get { return _artNetSync; }
            set { SetValue(ref _artNetSync, value); }
        }

        public bool ArtNetUseOptimizedTiming
        {
            get { return _artNetUseOptimizedTiming; }
            set { SetValue(ref _artNetUseOptimizedTiming, value); }
        }

        public string ArtNetDefaultInterface
        {
            get { return _artNetDefaultInterface; }
            set { SetValue(ref _artNetDefaultInterface, value); }
        }

        public List<string> ArtNetMacAllowList
        {
            get { return _artNetMacAllowList; }
            set { SetValue(ref _artNetMacAllowList, value); }
        }

        public List<string> ArtNetMacDenyList
        {
            get { return _artNetMacDenyList; }
            set { SetValue(ref _artNetMacDenyList, value); }
        }

        public List<string> ArtNetIpAllowList
        {
            get { return _artNetIpAllowList; }
            set { SetValue(ref _artNetIpAllowList, value); }
        }

        public List<string> ArtNetIpDenyList
        {
            get { return _artNetIpDenyList; }
            set { SetValue(ref _artNetIpDenyList, value); }
        }

        public bool SacnEnabled
        {
            get { return _sacnEnabled; }
            set { SetValue(ref _sacnEnabled, value); }
        }

        public bool SacnUseOptimizedTiming
        {
            get { return _sacnUseOptimizedTiming; }
            set { SetValue(ref _sacnUseOptimizedTiming, value); }
        }

        public string SacnLocalInterface
        {
            get { return _sacnLocalInterface; }
            set { SetValue(ref _sacnLocalInterface, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value); }
        }

        public bool ExtendedMultiThreading
        {
            get { return _extendedMultiThreading; }
            set { SetValue(ref _extendedMultiThreading, value); }
        }

        public int MinimumRenderedFunctionsPerCore
        {
            get { return _minimumRenderedFunctionsPerCore; }
            set { SetValue(ref _minimumRenderedFunctionsPerCore, value); }
        }

        public int MaximumRenderedFunctionsPerCore
        {
            get { return _maximumRenderedFunctionsPerCore; }
            set { SetValue(ref _maximumRenderedFunctionsPerCore, value); }
        }

        public bool UsesNewEngine
        {
            get { return _usesNewEngine; }
            set { SetValue(ref _usesNewEngine, value); }
        }

        public string DatabaseAddress
        {
            get { return _databaseAddress; }
            set { SetValue(ref _databaseAddress, value); }
        }

        public string DatabasePassword
        {
            get { return _databasePassword; }
            set { SetValue(ref _databasePassword, value); }
        }

        public int DatabasePort
        {
            get { return _databasePort; }
            set { SetValue(ref _databasePort, value); }
        }

        public bool DatabaseUseSsl
        {
            get { return _databaseUseSsl; }
            set { SetValue(ref _databaseUseSsl, value); }
        }

        public Guid InstanceId
        {
            get { return _instanceId; }
            set { SetValue(ref _instanceId, value); }
        }

        public byte EngineFps
        {
            get { return _engineFps; }
            set { SetValue(ref _engineFps, value); }
        }

        public bool IsWebserverEnabled
        {
            get { return _isWebserverEnabled; }
            set { SetValue(ref _isWebserverEnabled, value); }
        }

        public string WebserverIpAddress
        {
            get { return _webserverIpAddress; }
            set { SetValue(ref _webserverIpAddress, value); }
        }

        public int WebserverPort
        {
            get { return _webserverPort; }
            set { SetValue(ref _webserverPort, value); }
        }

        public string Username
        {
            get { return _username; }
            set { SetValue(ref _username, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetValue(ref _password, value); }
        }

        public bool EnableRestHttp
        {
            get { return _enableRestHttp; }
            set { SetValue(ref _enableRestHttp, value); }
        }

        public bool EnableRestHttps
        {
            get { return _enableRestHttps; }
            set { SetValue(ref _enableRestHttps, value); }
        }

        public bool UseOwnSslCertificate
        {
            get { return _useOwnSslCertificate; }
            set { SetValue(ref _useOwnSslCertificate, value); }
        }

        public string SslCertificateFilename
        {
            get { return _sslCertificateFilename; }
            set { SetValue(ref _sslCertificateFilename, value); }
        }

        public string SslCertificatePassword
        {
            get { return _sslCertificatePassword; }
            set { SetValue(ref _sslCertificatePassword, value); }
        }

        public bool IsAutoRestoreProjectEnabled
        {
            get { return _isAutoRestoreProjectEnabled; }
            set { SetValue(ref _isAutoRestoreProjectEnabled, value); }
        }

        public int AutoSaveInterval
        {
            get { return _autoSaveInterval; }
            set { SetValue(ref _autoSaveInterval, value); }
        }

        public AstronomicEvent DefaultAstronomicEvent
        {
            get { return _defaultAstronomicEvent; }
            set { SetValue(ref _defaultAstronomicEvent, value); }
        }

        public Twilight DefaultAstronomicTwilight
        {
            get { return _defaultAstronomicTwilight; }
            set { SetValue(ref _defaultAstronomicTwilight, value); }
        }

        public string DefaultAstronomicLocationName
        {
            get { return _defaultAstronomicLocationName; }
            set { SetValue(ref _defaultAstronomicLocationName, value); }
        }

        public string DefaultAstronomicLocationCountry
        {
            get { return _defaultAstronomicLocationCountry; }
            set { SetValue(ref _defaultAstronomicLocationCountry, value); }
        }

        public long DefaultAstronomicLatitudeDegrees
        {
            get { return _defaultAstronomicLatitudeDegrees; }
            set { SetValue(ref _defaultAstronomicLatitudeDegrees, value); }
        }

        public long DefaultAstronomicLatitudeMinutes
        {
            get { return _defaultAstronomicLatitudeMinutes; }
            set { SetValue(ref _defaultAstronomicLatitudeMinutes, value); }
        }

        public LatitudeSign DefaultAstronomicLatitudeSign
        {
            get { return _defaultAstronomicLatitudeSign; }
            set { SetValue(ref _defaultAstronomicLatitudeSign, value); }
        }

        public long DefaultAstronomicLongitudeDegrees
        {
            get { return _defaultAstronomicLongitudeDegrees; }
            set { SetValue(ref _defaultAstronomicLongitudeDegrees, value); }
        }

        public long DefaultAstronomicLongitudeMinutes
        {
            get { return _defaultAstronomicLongitudeMinutes; }
            set { SetValue(ref _defaultAstronomicLongitudeMinutes, value); }
        }

        public LongitudeSign DefaultAstronomicLongitudeSign
        {
            get { return _defaultAstronomicLongitudeSign; }
            set { SetValue(ref _defaultAstronomicLongitudeSign, value); }
        }

        public long DefaultAstronomicTimeOffset
        {
            get { return _defaultAstronomicTimeOffset; }
            set { SetValue(ref _defaultAstronomicTimeOffset, value); }
        }

        public long DefaultAstronomicLatestStartOffset
        {
            get { return _defaultAstronomicLatestStartOffset; }
            set { SetValue(ref _defaultAstronomicLatestStartOffset, value); }
        }

        public string DefaultAstronomicTimeZoneStandardName
        {
            get { return _defaultAstronomicTimeZoneStandardName; }
            set { SetValue(ref _defaultAstronomicTimeZoneStandardName, value); }
        }

        public string DefaultAstronomicTimeZoneDisplayName
        {
            get { return _defaultAstronomicTimeZoneDisplayName; }
            set { SetValue(ref _defaultAstronomicTimeZoneDisplayName, value); }
        }

        public string DefaultAstronomicTimeZoneDayLightName
        {
            get { return _defaultAstronomicTimeZoneDayLightName; }
            set { SetValue(ref _defaultAstronomicTimeZoneDayLightName, value); }
        }

        public int MaximumLogFileAge
        {
            get { return _maximumLogFileAge; }
            set { SetValue(ref _maximumLogFileAge, value); }
        }

        public int TimezoneIndex
        {
            get { return _timezoneIndex; }
            set { SetValue(ref _timezoneIndex, value); }
        }

        public bool CooperationEnabled
        {
            get { return _cooperationEnabled; }
            set { SetValue(ref _cooperationEnabled, value); }
        }

        public bool LogDebugToFile
        {
            get { return _logDebugToFile; }
            set { SetValue(ref _logDebugToFile, value); }
        }

        public string NtpServer
        {
            get { return _ntpServer; }
            set { SetValue(ref _ntpServer, value); }
        }

        public string DataCollectionConfiguration
        {
            get { return _dataCollectionConfiguration; }
            set { SetValue(ref _dataCollectionConfiguration, value); }
        }

        public bool IsBackupEnabled
        {
            get { return _isBackupEnabled; }
            set { SetValue(ref _isBackupEnabled, value); }
        }

        public bool IsBackupMaster
        {
            get { return _isBackupMaster; }
            set { SetValue(ref _isBackupMaster, value); }
        }

        public int BackupPort
        {
            get { return _backupPort; }
            set { SetValue(ref _backupPort, value); }
        }

        public string BackupProjectFilePath
        {
            get { return _backupProjectFilePath; }
            set { SetValue(ref _backupProjectFilePath, value); }
        }

        public string BackupPartnerAddress
        {
            get { return _backupPartnerAddress; }
            set { SetValue(ref _backupPartnerAddress, value); }
        }

        public bool IsAvailableControllersIdentifyModeEnabled
        {
            get { return _isAvailableControllersIdentifyModeEnabled; }
            set { SetValue(ref _isAvailableControllersIdentifyModeEnabled, value); }
        }

        public string UserStorageDirectory
        {
            get { return _userStorageDirectory; }
            set { SetValue(ref _userStorageDirectory, value); }
        }

        public bool IsAutomaticNodeReplacementEnabled
        {
            get { return _isAutomaticNodeReplacementEnabled; }
            set { SetValue(ref _isAutomaticNodeReplacementEnabled, value); }
        }

        public bool IsEbusDebuggingEnabled
        {
            get { return _isEbusDebuggingEnabled; }
            set { SetValue(ref _isEbusDebuggingEnabled, value); }
        }

        public bool IsStaticFileHostingEnabled
        {
            get { return _isStaticFileHostingEnabled; }
            set { SetValue(ref _isStaticFileHostingEnabled, value); }
        }

        public int StaticFileWebserverPort
        {
            get { return _staticFileWebserverPort; }
            set { SetValue(ref _staticFileWebserverPort, value); }
        }

        public string StaticFileWebserverUsername
        {
            get { return _staticFileWebserverUsername; }
            set { SetValue(ref _staticFileWebserverUsername, value); }
        }

        public string StaticFileWebserverPassword
        {
            get { return _staticFileWebserverPassword; }
            set { SetValue(ref _staticFileWebserverPassword, value); }
        }

        #endregion

        #region ISympholightConfiguration
        string[] ISympholightConfiguration.DisabledEnetIpAddresses => ToArray(DisabledEnetIpAddresses);
        string[] ISympholightConfiguration.EnabledEnetIpAddresses => ToArray(EnabledEnetIpAddresses);
        string[] ISympholightConfiguration.ArtNetMacAllowList => ToArray(ArtNetMacAllowList);
        string[] ISympholightConfiguration.ArtNetMacDenyList => ToArray(ArtNetMacDenyList);
        string[] ISympholightConfiguration.ArtNetIpAllowList => ToArray(ArtNetIpAllowList);
        string[] ISympholightConfiguration.ArtNetIpDenyList => ToArray(ArtNetIpDenyList);
        #endregion

        #region Static Methods
        /// <summary>
        /// Reads a configuration from an already opened stream; the stream stays open.
        /// </summary>
        public static SympholightConfiguration FromXml(Stream xmlStream)
        {
            var serializer = new XmlSerializer(typeof(SympholightConfiguration));
            using (var reader = XmlReader.Create(xmlStream, new XmlReaderSettings { CheckCharacters = false, CloseInput = false }))
            {
                return (SympholightConfiguration)serializer.Deserialize(reader);
            }
        }
        #endregion

        #region Methods
        public void SetDatabasePassword(string clearTextPassword)
        {
            DatabasePassword = clearTextPassword ?? string.Empty;
        }

        public string GetDatabasePassword()
        {
            return DatabasePassword ?? string.Empty;
        }

        public void SetSslCertificatePassword(string clearTextPassword)
        {
            SslCertificatePassword = clearTextPassword;
        }

        public string GetSslCertificatePassword()
        {
            return SslCertificatePassword;
        }

        public IPAddress GetBackupPartnerAddress()
        {
            IPAddress address;
            return IPAddress.TryParse(BackupPartnerAddress, out address) ? address : null;
        }

        /// <summary>
        /// Save to an existing stream (open for writing).
        /// </summary>
        public void SaveToXml(Stream xmlStream)
        {
            var serializer = new XmlSerializer(typeof(SympholightConfiguration));
            serializer.Serialize(xmlStream, this);
        }

        /// <summary>
        /// Saves to the versioned CoreSettings.xml in the data root, the file the builder loads.
        /// </summary>
        public string SaveToFile(IPathHelper pathHelper)
        {
            string settingsFile = pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, "CoreSettings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            using (var fs = new FileStream(settingsFile, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                SaveToXml(fs);
            }
            return settingsFile;
        }

        private static string[] ToArray(List<string> list)
        {
            return list?.ToArray() ?? new string[0];
        }

        private void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            ConfigurationChanged?.Invoke(this, System.EventArgs.Empty);
        }
        #endregion
    }
}
