/*
 * Read-only view of the instance configuration. It covers name and id, engine frame rate, ENet
 * address lists, web server, auto-save and restore, log age, NTP, backup pairing, user storage,
 * node replacement, debugging, data hub, and Art-Net and sACN network settings.
 */
using System;

namespace Torverex.Contracts
{
    public interface ISympholightConfiguration
    {
        /// <summary>
        /// Both ENet lists are plain string arrays rather than IPAddress values, so any parsing
        /// falls to the caller.
        /// </summary>
        string[] DisabledEnetIpAddresses { get; }
        string[] EnabledEnetIpAddresses { get; }

        string Name { get; }
        Guid InstanceId { get; }

        /// <summary>
        /// A byte, so at most 255; ISystemInformation.EngineFps is a float instead.
        /// </summary>
        byte EngineFps { get; }

        bool IsWebserverEnabled { get; }
        string WebserverIpAddress { get; }
        int WebserverPort { get; }

        bool IsAutoRestoreProjectEnabled { get; }
        int AutoSaveInterval { get; }

        int MaximumLogFileAge { get; }
        string NtpServer { get; }

        /// <summary>
        /// Backup settings work together: the enable flag, the master role, the port, the project
        /// file path and the partner address.
        /// </summary>
        bool IsBackupEnabled { get; }
        bool IsBackupMaster { get; }
        int BackupPort { get; }
        string BackupProjectFilePath { get; }
        string BackupPartnerAddress { get; }

        string UserStorageDirectory { get; }

        bool IsAutomaticNodeReplacementEnabled { get; }

        bool IsEbusDebuggingEnabled { get; }

        string DataHubServer { get; }

        bool ArtNetEnabled { get; }
        bool ArtNetSync { get; }
        bool ArtNetUseOptimizedTiming { get; }
        string ArtNetDefaultInterface { get; }
        /// <summary>
        /// Art-Net keeps separate allow and deny lists for MAC and for IP addresses, all as string
        /// arrays.
        /// </summary>
        string[] ArtNetMacAllowList { get; }
        string[] ArtNetMacDenyList { get; }
        string[] ArtNetIpAllowList { get; }
        string[] ArtNetIpDenyList { get; }
        bool SacnEnabled { get; }
        bool SacnUseOptimizedTiming { get; }
        string SacnLocalInterface { get; }
        /// <summary>
        /// Whether historical values are kept in a database on this controller. A configuration
        /// without that setting answers false.
        /// </summary>
        bool IsLocalHistoryDatabaseEnabled => false;
    }
}
