/*
 * Pairs two controllers as master and backup over ENet and lets the backup take over a show when
 * the master is missing. Registered attributes drive a status state machine through their Changed
 * handlers. Enabling sets Connecting, which looks for the partner among discovered devices. Device
 * found and lost events switch ConnectionEstablished on and off. A master that is not on a core
 * platform then uploads its show on a timer and retries through the transfer events. A backup with
 * no master waits one minute, then 30 seconds more, then loads its local backup show.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Timers;
using Timer = System.Timers.Timer;
using Autofac;
using Torverex.Base.Events;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using log4net;
using SympholightCore.AppConfiguration;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.Utils;

namespace SympholightCore.Backup
{
    public class BackupManager:AttributedElementBase, IBackupManager
    {
        private readonly ILog _log = LogManager.GetLogger("Log", "Backup");
        private readonly ILog _notify = LogManager.GetLogger("Notify", "Backup");
        private readonly IENetSympholightDataProvider _enetManager;
        private readonly IShowFileTransferUtil _showFileTransferUtil;
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly ShowFileManager _showFileManager;
        private readonly PathHelper _pathHelper;
        private readonly ISynchronizationTarget _synchronizationTarget;
        /// <summary>
        /// All three timers are one-shot (AutoReset false), so each Start schedules a single
        /// Elapsed, raised on a thread-pool thread; only the status and connection handlers start
        /// them again.
        /// </summary>
        private readonly Timer _timeoutTimer, _uploadTimer, _connectionTimeoutTimer;
        private readonly IAttributeAccessor<bool> _enabledAccessor;
        private readonly IAttributeAccessor<bool> _isMasterAccessor;
        private readonly IAttributeAccessor<string> _showFileAccessor;
        private readonly IAttributeAccessor<IPAddress> _partnerAddressAccessor;
        private readonly IAttributeAccessor<bool> _connectionEstablishedAccessor;
        private readonly IAttributeAccessor<BackupStatus> _backupStatusAccessor;
        /// <summary>
        /// Counts failed uploads since the last fresh upload sequence, which resets it to 0. With
        /// UploadRetries 3, failures 1 to 3 each schedule another try and the fourth sets Error, so
        /// at most four attempts are made.
        /// </summary>
        private int _uploadTry;
        /// <summary>
        /// Identifier of the partner accepted by ConnectToPartner, or Guid.Empty when none;
        /// DeviceLost only clears the connection for the device carrying this identifier.
        /// </summary>
        private Guid _connectedGuid;
        /// <summary>
        /// A backup stuck in Connecting moves to Timeout after ConnectionTimeout, then takes over
        /// after TimeoutDelay, so takeover comes about 60 + 30 = 90 seconds after Connecting began.
        /// </summary>
        private const int ConnectionTimeout = 60 * 1000;    //1 Min
        private const int TimeoutDelay = 30*1000;           //30sec
        private const int UploadDelay = 5*1000;
        private const int UploadRetries = 3;

        /// <summary>
        /// The public events keep no handler list of their own: subscribing attaches straight to
        /// the accessor's Changed event, so outside listeners see the same changes as the internal
        /// handlers. SlaveAddressChanged is wired to the PartnerAddress attribute.
        /// </summary>
        public event AttributeChangedEventHandler<bool> EnabledChanged
        {
            add { _enabledAccessor.Changed += value; }
            remove { _enabledAccessor.Changed -= value; }
        }

        public event AttributeChangedEventHandler<bool> IsMasterChanged
        {
            add { _isMasterAccessor.Changed += value; }
            remove { _isMasterAccessor.Changed -= value; }
        }

        public event AttributeChangedEventHandler<string> ShowFileChanged
        {
            add { _showFileAccessor.Changed += value; }
            remove { _showFileAccessor.Changed -= value; }
        }

        public event AttributeChangedEventHandler<IPAddress> SlaveAddressChanged
        {
            add { _partnerAddressAccessor.Changed += value; }
            remove { _partnerAddressAccessor.Changed -= value; }
        }

        public event AttributeChangedEventHandler<bool> ConnectionEstablishedChanged
        {
            add { _connectionEstablishedAccessor.Changed += value; }
            remove { _connectionEstablishedAccessor.Changed -= value; }
        }

        public event AttributeChangedEventHandler<BackupStatus> StatusChanged
        {
            add { _backupStatusAccessor.Changed += value; }
            remove { _backupStatusAccessor.Changed -= value; }
        }

        public BackupManager(ILifetimeScope scope, IENetSympholightDataProvider enetManager, IShowFileTransferUtil showFileTransferUtil, ISympholightConfigurationInternal configuration, ShowFileManager showFileManager, PathHelper pathHelper, ISynchronizationTarget synchronizationTarget)
            : base(scope)
        {
            _enetManager = enetManager;
            _showFileTransferUtil = showFileTransferUtil;
            _configuration = configuration;
            _showFileManager = showFileManager;
            _pathHelper = pathHelper;
            _synchronizationTarget = synchronizationTarget;
            // Start state: disabled, not master, empty show file, no partner address, status
            // Disabled.
            _enabledAccessor = RegisterAttribute("Enabled", false);
            _isMasterAccessor = RegisterAttribute("IsMaster", false);
            _showFileAccessor = RegisterAttribute("ShowFile", string.Empty);
            _partnerAddressAccessor = RegisterAttribute<IPAddress>("PartnerAddress", null);
            _connectionEstablishedAccessor = RegisterAttribute("ConnectionEstablished", false);
            _backupStatusAccessor = RegisterAttribute("BackupStatus", BackupStatus.Disabled);

            //Callbacks
            _enetManager.DeviceFound += EnetManagerDeviceFound;
            _enetManager.DeviceLost += EnetManagerDeviceLost;
            // The handlers on the accessors form the state machine: each assignment to Enabled,
            // ConnectionEstablished or Status triggers the next step.
            _enabledAccessor.Changed += EnabledAccessorChanged;
            _connectionEstablishedAccessor.Changed += ConnectionEstablishedAccessorChanged;
            _backupStatusAccessor.Changed += BackupStatusAccessorChanged;
            _showFileTransferUtil.ShowTransferSuccess += ShowFileTransferUtilShowTransferSuccess;
            _showFileTransferUtil.ShowTransferFailed += ShowFileTransferUtilShowTransferFailed;


            _timeoutTimer = new Timer(TimeoutDelay) { AutoReset = false };
            _timeoutTimer.Elapsed += TimeoutTimerElapsed;
            _uploadTimer = new Timer(UploadDelay) { AutoReset = false };
            _uploadTimer.Elapsed += UploadTimerElapsed;
            _connectionTimeoutTimer = new Timer(ConnectionTimeout) { AutoReset = false };
            _connectionTimeoutTimer.Elapsed += ConnectionTimeoutTimerElapsed;
        }

        public bool Enabled
        {
            get { return _enabledAccessor.Value; }
            set { _enabledAccessor.Value = value; }
        }
        public bool IsMaster
        {
            get { return _isMasterAccessor.Value; }
            set { _isMasterAccessor.Value = value; }
        }
        public string ShowFile
        {
            get { return _showFileAccessor.Value; }
            set { _showFileAccessor.Value = value; }
        }
        public IPAddress PartnerAddress
        {
            get { return _partnerAddressAccessor.Value; }
            set { _partnerAddressAccessor.Value = value; }
        }
        public bool ConnectionEstablished
        {
            get { return _connectionEstablishedAccessor.Value; }
            // Only ConnectToPartner, the device-lost handler and disabling change this value, and
            // its change handler sets the status.
            private set { _connectionEstablishedAccessor.Value = value; }
        }

        public BackupStatus Status
        {
            get { return _backupStatusAccessor.Value; }
            private set { _backupStatusAccessor.Value = value; }
        }

        /// <summary>
        /// True when the local hardware is Core2 or Core3. Otherwise the partner's reported
        /// hardware base decides, and the result is false while no partner is discovered, so the
        /// value can change as devices come and go. Each read scans the device array.
        /// </summary>
        public bool IsCorePlatform
        {
            get
            {
                if (_enetManager.HardwareBase == SympholightHardwareBase.Core2 || _enetManager.HardwareBase == SympholightHardwareBase.Core3) return true;
                var partner = CheckForPartner();
                if (partner != null)
                {
                    var partnersBase = partner.Device.DeviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympholight.HardwareBaseProperty);
                    return partnersBase == SympholightHardwareBase.Core2 || partnersBase == SympholightHardwareBase.Core3;
                }
                return false;
            }
        }

        public static string BackupShowName
        {
            get { return "BackupShow"; }
        }

        //IO Location of show in Backup mode are different between Legacy vs Sympholight Core Platform
        //This method will handle this appropriately.
        public static string BuildBackupFolderPath(IPathHelper pathHelper, bool isCorePlatform)
        {
            // A core platform keeps the backup show under CurrentShow and the legacy platform
            // under Backup, both in the versioned local data root.
            if (isCorePlatform)
                return pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, new []{"CurrentShow"});
            else
                return pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, new[]{"Backup"});
        }

        /// <summary>
        /// Only when enabled, connected and not on a core platform: resets the retry count and
        /// schedules an upload after UploadDelay (5 s). Otherwise returns false and changes
        /// nothing.
        /// </summary>
        public bool ReuploadShow()
        {
            if (Enabled && ConnectionEstablished && !IsCorePlatform)
            {
                Status = BackupStatus.UploadPending;
                _uploadTry = 0;
                _uploadTimer.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Switching Enabled off and on runs EnabledAccessorChanged twice. The first run clears the
        /// connection, timers and identifier and sets Disabled; the second sets Connecting and
        /// starts a fresh partner search. Does nothing while disabled.
        /// </summary>
        public void Reset()
        {
            if (Enabled)
            {
                Enabled = false;
                Enabled = true;
            }
        }

        public string GetStatusString()
        {
            // For example a connected master gives "Connected (Master)".
            var master = IsMaster ? "Master" : "Backup";
            return string.Format("{0} ({1})", Status, master);
        }

        /// <summary>
        /// Used to hand control back to a master that has reappeared, since after takeover the
        /// Backup status makes DeviceFound ignore it. The partner must be discovered and pass
        /// verification; Connecting then reconnects through BackupStatusAccessorChanged. Enabled is
        /// not checked here.
        /// </summary>
        public bool GiveControlBack()
        {
            var partner = CheckForPartner();
            if (partner == null)
            {
                _notify.Error("Can not give control back to Master, because there is no Master!");
                return false;
            }
            var returnString = VerifyPartner(partner);
            if(returnString != null)
            {
                _notify.Error(returnString);
                return false;
            }
            Status = BackupStatus.Connecting;
            return true;
        }

        private void ConnectionTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // A master never times out; it keeps waiting in Connecting.
            if (IsMaster)
                return;

            var fileName = CheckIfBackupShowfileExists();

            // Without a backup show file to load, the backup stays in Connecting and no further
            // timer is started.
            if (fileName == null)
                return;

            // The delay reported is TimeoutDelay/1000 = 30 seconds, counted by the timer that the
            // Timeout status starts.
            _log.Info(string.Format("Found no Master. Backup will takeover in {0}s.", TimeoutDelay/1000));
            Status = BackupStatus.Timeout;
        }

        /// <summary>
        /// Runs on every status change, including changes made inside it: ConnectToPartner sets
        /// ConnectionEstablished, whose handler sets Connected and re-enters here.
        /// </summary>
        private void BackupStatusAccessorChanged(object sender, AttributeChangedEventArgs<BackupStatus> args)
        {
            switch (args.NewValue)
            {
                case BackupStatus.Connecting:
                    // A backup entering Connecting calls CreateNewShow(false) before looking for
                    // its partner; a master keeps its current show.
                    if (!IsMaster) _showFileManager.CreateNewShow(false);
                    var partner = CheckForPartner();
                    if (partner != null)
                    {
                        // Either sets ConnectionEstablished, leading to Connected or
                        // UploadPending, or sets Error.
                        ConnectToPartner(partner);
                        break;
                    }

                    //we want a Master to discover its Slave. Thus he has to wait forever.
                    //Slave waits a min
                    if (!IsMaster)
                        _connectionTimeoutTimer.Start();

                    break;
                case BackupStatus.Connected:
                // Once connected or uploading, the pending connection timeout is cancelled so the
                // backup does not move to Timeout.
                case BackupStatus.UploadPending:
                    _connectionTimeoutTimer.Stop();
                    break;
                case BackupStatus.Timeout:
                    // Starts the takeover countdown; a connection made before it elapses stops it
                    // in ConnectionEstablishedAccessorChanged.
                    _timeoutTimer.Start();
                    break;
            }
        }

        /// <summary>
        /// Returns the backup show path or null. On legacy hardware only BackupShow.hfp and then
        /// BackupShow.lprj are tried, so .hfp wins when both exist. On a core platform the first
        /// file in Directory.GetFiles order with extension exactly ".lprj" or ".hfp" is taken,
        /// whatever its name.
        /// </summary>
        private string CheckIfBackupShowfileExists()
        {
            var backupFolderPath = BuildBackupFolderPath(_pathHelper, IsCorePlatform);

            if (!IsCorePlatform)
            {
                var backupFileHfp = Path.Combine(backupFolderPath, BackupShowName + ".hfp");
                if (File.Exists(backupFileHfp))
                    return backupFileHfp;
                var backupFileLprj = Path.Combine(backupFolderPath, BackupShowName + ".lprj");
                if (File.Exists(backupFileLprj))
                    return backupFileLprj;
            }
            else
            {
                var files = Directory.GetFiles(backupFolderPath);
                foreach(var file in  files)
                {
                    var finfo = new FileInfo(file);
                    if (finfo.Extension.Equals(".lprj") || finfo.Extension.Equals(".hfp"))
                        return file;
                }
            }

            return null;
        }

        private void TimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var fileName = CheckIfBackupShowfileExists();
            // The file is checked again at takeover, since it may have gone since the connection
            // timeout; with none the status ends in Error.
            if (fileName == null)
            {
                _notify.Error("No backup project file found.");
                Status = BackupStatus.Error;
                return;
            }
            _log.Info("Takeover control!");
            // The timer fires on a thread-pool thread, so loading is handed to the synchronization
            // target. Backup is set after loading, and from then on DeviceFound no longer
            // reconnects the partner.
            _synchronizationTarget.ExecuteSynchronized(() => _showFileManager.LoadFromFile(fileName));
            Status = BackupStatus.Backup;
        }

        private void ShowFileTransferUtilShowTransferFailed(object sender, MessageEventAgrs args)
        {
            _notify.Error(args.Message);
            // Worked example: failures one, two and three set UploadPending and restart the 5 s
            // timer; the fourth failure gives _uploadTry 4, which exceeds UploadRetries and sets
            // Error.
            _uploadTry++;
            if (_uploadTry <= UploadRetries)
            {
                Status = BackupStatus.UploadPending;
                _log.Warn(string.Format("Upload retry {0}", _uploadTry));
                _uploadTimer.Start();
            }
            else
            {
                Status = BackupStatus.Error;
            }
        }

        private void ShowFileTransferUtilShowTransferSuccess(object sender, EventArgs e)
        {
            _log.Info(string.Format("Project file successfully transferred to {0}", PartnerAddress));
            // Connected stops the connection timeout, which has no effect if it is not running.
            Status = BackupStatus.Connected;
        }

        private void UploadTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Uploading is set before the call, so listeners see it while the transfer runs.
            Status = BackupStatus.Uploading;
            // ShowFile is sent as it stands, as a backup file that the partner stores without
            // loading. Success or failure comes back through the ShowTransfer events, not through
            // a return value.
            _showFileTransferUtil.UploadShowFile(PartnerAddress, _configuration.WebserverPort, _configuration.Username, _configuration.Password, ShowFile, false);

        }

        private void ConnectionEstablishedAccessorChanged(object sender, AttributeChangedEventArgs<bool> args)
        {
            // Disabling sets ConnectionEstablished false; this guard keeps that from moving the
            // status to Connecting or Timeout afterwards.
            if (!Enabled)
                return;
            
            if (ConnectionEstablished)
            {
                _log.Info(string.Format("Connection to partner ({0}) established.", PartnerAddress));
                _timeoutTimer.Stop();
                // Connected is set even when UploadPending follows at once, so listeners see both,
                // and both stop the connection timeout.
                Status = BackupStatus.Connected;
                
                if (IsMaster && !IsCorePlatform)
                {
                    Status = BackupStatus.UploadPending;
                    _uploadTry = 0;
                    _uploadTimer.Start();
                }
                
            }
            else
            {
                _log.Info(string.Format("Connection to partner ({0}) is lost.", PartnerAddress));
                if (IsMaster)
                {
                    // A master goes back to Connecting with no timer and waits for its partner to
                    // be found again.
                    Status = BackupStatus.Connecting;
                }
                else
                {
                   // A backup skips the one-minute connection wait and goes straight to Timeout,
                   // so takeover follows 30 seconds later, or Error if no backup show file exists
                   // then.
                   Status = BackupStatus.Timeout;
                }
            }
        }

        private void EnetManagerDeviceFound(object sender, ENetDeviceEventArgs e)
        {
            // Ignored while disabled, after takeover, and for any device whose IP address is not
            // PartnerAddress.
            if (Enabled && Status!=BackupStatus.Backup && IsPartner(e.Device))
            {
                ConnectToPartner(e.Device);
            }
        }

        private void ConnectToPartner(IManagedENetInterface device)
        {
            // On success the device's identifier is recorded for matching in
            // EnetManagerDeviceLost, then ConnectionEstablished is set, whose handler picks the
            // next status.
            var returnString = VerifyPartner(device);
            var liveDevice = device as ILiveENet2InterfaceSympholight;
            if(returnString != null)
            {
                Status = BackupStatus.Error;
                _notify.Error(returnString);
                return;
            }
            _connectedGuid = liveDevice.Identifier;
            ConnectionEstablished = true;
        }

        /// <summary>
        /// Returns null when the device is an acceptable partner, else an error message. Checks in
        /// order: a live Sympholight device, backup enabled on the partner, the partner's
        /// configured partner address among this machine's ENet IPs, and the same software version.
        /// </summary>
        private string VerifyPartner(IManagedENetInterface device)
        {
            var liveDevice = device as ILiveENet2InterfaceSympholight;
            if (liveDevice?.Device == null)
                return "Wrong device";

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // Built from the executing assembly's Major.Minor.Build, for example 4.2.1530 gives
            // (4, 2, 1530); the revision number takes no part in the comparison.
            IVersionNo ownVersion = new VersionNo((byte)version.Major, (byte)version.Minor, (ushort)version.Build);
            var partnerMainVersion = liveDevice.Device.DeviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympholight.SoftwareVersionProperty);
            var partnerBackupEnabled = liveDevice.Device.DeviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympholight.BackupEnabledProperty);
            var partnerAddress = liveDevice.Device.DeviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympholight.BackupPartnerAddressProperty);

            if (!partnerBackupEnabled)
            {
                return "Backup is not enabled on partner address.";
            }

            if (!_enetManager.LocalIPsWithEnet.Contains(partnerAddress))
            {
                return "Partner is not configured to work with this machine in backup mode.";
            }

            if (!ownVersion.Equals(partnerMainVersion))
            {
                return "Partner needs the same software version.";
            }

            return null;
        }

        private void EnetManagerDeviceLost(object sender, ENetDeviceEventArgs e)
        {
            // Only the device whose identifier matches the connected partner clears the
            // connection; losing any other device changes nothing.
            if (Enabled && e.Device is ILiveENet2InterfaceSympholight liveDevice)
            {
                if (liveDevice.Identifier.Equals(_connectedGuid))
                {
                    _connectedGuid = Guid.Empty;
                    ConnectionEstablished = false;
                }
            }
        }

        private bool IsPartner(IManagedENetInterface managedDevice)
        {
            // Matches by IP address alone; false when the device, its IP or PartnerAddress is
            // null.
            return managedDevice?.Device?.IpAddress != null && managedDevice.Device.IpAddress.Equals(PartnerAddress);
        }

        private void EnabledAccessorChanged(object sender, AttributeChangedEventArgs<bool> args)
        {
            // Enabling starts the partner search through the status handler.
            if (Enabled)
            {
                Status = BackupStatus.Connecting;
            }
            else
            {
                // Disabling clears the connection first, stops all three timers and forgets the
                // partner identifier, so nothing stays scheduled.
                ConnectionEstablished = false;
                Status = BackupStatus.Disabled;
                _uploadTimer.Stop();
                _timeoutTimer.Stop();
                _connectionTimeoutTimer.Stop();
                _connectedGuid = Guid.Empty;
            }
        }

        /// <summary>
        /// Returns the first discovered device whose IP is PartnerAddress, or null if none is
        /// present.
        /// </summary>
        private IManagedENetInterface CheckForPartner()
        {
            var devices = _enetManager.GetDeviceArray();
            IManagedENetInterface partner = null;
            foreach (var device in devices)
            {
                if (IsPartner(device))
                {
                    partner = device;
                    break;
                }
            }
            return partner;
        }
    }
}
