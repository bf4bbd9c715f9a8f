/*
 * Wraps an ISympholightConfiguration and exposes every setting by reading through to it on each
 * access, so values follow the wrapped object at read time and are never a snapshot. Only Name is
 * transformed on the way out, and IsWebserverEnabled is left out of Newtonsoft.Json output.
 */
using Torverex.Contracts;
using System;

using Newtonsoft.Json;

namespace SympholightWebApi.Entities
{
    public class Configuration : ISympholightConfiguration
    {
        /// <summary>
        /// The constructor does not check for null, so a null configuration surfaces only at the
        /// first property read, as a NullReferenceException.
        /// </summary>
        private readonly ISympholightConfiguration _configuration;

        public Configuration(ISympholightConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string[] DisabledEnetIpAddresses => _configuration.DisabledEnetIpAddresses;
        public string[] EnabledEnetIpAddresses => _configuration.EnabledEnetIpAddresses;
        /// <summary>
        /// Every "%u" becomes the current user name and every "%h" becomes the machine name. For
        /// example, "%h-%u" on host Stage1 for user op gives "Stage1-op". The user name is
        /// substituted first, so any "%h" inside the user name is replaced by the machine name as
        /// well.
        /// </summary>
        public string Name => _configuration.Name.Replace("%u", Environment.UserName).Replace("%h", Environment.MachineName);
        public Guid InstanceId => _configuration.InstanceId;
        public byte EngineFps => _configuration.EngineFps;
        public string WebserverIpAddress => _configuration.WebserverIpAddress;
        public int WebserverPort => _configuration.WebserverPort;
        /// <summary>
        /// Newtonsoft skips this property when serializing, so JSON output never carries it, but
        /// code can still read it.
        /// </summary>
        [JsonIgnore]
        public bool IsWebserverEnabled => _configuration.IsWebserverEnabled;
        public bool IsAutoRestoreProjectEnabled => _configuration.IsAutoRestoreProjectEnabled;
        public int AutoSaveInterval => _configuration.AutoSaveInterval;
        public int MaximumLogFileAge => _configuration.MaximumLogFileAge;
        public string NtpServer => _configuration.NtpServer;

        public bool IsBackupEnabled => _configuration.IsBackupEnabled;
        public bool IsBackupMaster => _configuration.IsBackupMaster;
        public int BackupPort => _configuration.BackupPort;
        public string BackupProjectFilePath => _configuration.BackupProjectFilePath;
        public string BackupPartnerAddress => _configuration.BackupPartnerAddress;
        public string UserStorageDirectory => _configuration.UserStorageDirectory;

        public bool IsAutomaticNodeReplacementEnabled => _configuration.IsAutomaticNodeReplacementEnabled;

        public bool IsEbusDebuggingEnabled => _configuration.IsEbusDebuggingEnabled;

        public string DataHubServer => _configuration.DataHubServer;

        public bool ArtNetEnabled => _configuration.ArtNetEnabled;

        public bool ArtNetSync => _configuration.ArtNetSync;

        public bool ArtNetUseOptimizedTiming => _configuration.ArtNetUseOptimizedTiming;

        public string[] ArtNetMacAllowList => _configuration.ArtNetMacAllowList;

        public string[] ArtNetMacDenyList => _configuration.ArtNetMacDenyList;

        public string[] ArtNetIpAllowList => _configuration.ArtNetIpAllowList;

        public string[] ArtNetIpDenyList => _configuration.ArtNetIpDenyList;

        public string ArtNetDefaultInterface => _configuration.ArtNetDefaultInterface;

        public bool SacnEnabled => _configuration.SacnEnabled;

        public bool SacnUseOptimizedTiming => _configuration.SacnUseOptimizedTiming;

        public string SacnLocalInterface => _configuration.SacnLocalInterface;

      public bool IsLocalHistoryDatabaseEnabled => _configuration.IsLocalHistoryDatabaseEnabled;
    }
}
