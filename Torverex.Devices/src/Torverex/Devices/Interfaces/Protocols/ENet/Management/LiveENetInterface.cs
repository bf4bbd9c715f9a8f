using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Ionic.Zip;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Contracts.Internal.EventArgs;
using A;
using Torverex.Devices.Interfaces.Protocols.ENet.Engine;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// Represents a device in the message bus that supports c!e-net, and the SnapAndGo protocol,
    /// provides notifications, and identifies itself with a corporate ID and device type.
    /// </summary>
    /// <typeparam name="TIdentifierType">The device type's unique identifier type.</typeparam>
    public abstract class LiveENetInterface<TIdentifierType> : LiveInterface<TIdentifierType>, IManagedENetInterface, ILiveENetInterface<TIdentifierType>, IManagedENetInterfaceInternal,
            IEnetDeviceUser, A.IReleasableConnection, IConnectionBasedLiveInterface
    {
        private readonly object lockObject = new object();
        private IEnetDeviceUser latestConnectionOwner;
        private bool enableDeviceNotifications;
        private readonly ENetDeviceType deviceType;
        private IDeviceConfiguration deviceConfiguration;
        private RemoteENetDevice device;
        private readonly object currentFileTransferLock = new object();
        private readonly Queue<ENetFileTransfer> fileTransferQueue = new Queue<ENetFileTransfer>();
        private readonly ILog log = LogManager.GetLogger("torverex", typeof(LiveENetInterface<TIdentifierType>));
        private ENetFileTransfer currentFileTransfer;
        private string lastFileTransferErrorMessage;

        #region Abstract methods

        /// <summary>
        /// Determines whether this ENet interface supports file upload.
        /// </summary>
        /// <returns><c>true</c> if file upload is supported; otherwise, <c>false</c>.</returns>
        /// <remarks>
        /// If this property returns <c>false</c>, the methods <see cref="EnqueueFirmwareUpload"/>, <see cref="EnqueueFileUpload"/>
        /// and <see cref="CancelFileTransfers()"/> will have no effect.
        /// </remarks>
        public abstract bool SupportsFileUpload();

        /// <summary>
        /// Determines whether a newer firmware version is available.
        /// </summary>
        /// <param name="isCriticalUpdate"><c>true</c> if the update should be performed as soon as possible; otherwise, <c>false</c>.</param>
        /// <param name="newerVersion">The firmware version available for update.</param>
        /// <returns><c>true</c> if a firmware update is available; otherwise, <c>false</c>.</returns>
        public abstract bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out VersionNo newerVersion);

        /// <summary>
        /// Starts a firmware update on this ENet device.
        /// </summary>
        /// <param name="token">An optional token to identify the current operation. <c>null</c> will not be used for identification.</param>
        /// <param name="retryOnError"><c>true</c> if the file transfer should be retried on error; otherwise, <c>false</c>.</param>
        /// <param name="ignorePreviousVersion"><c>true</c> if the firmware update is attempted even if a previous firmware update
        /// was unsuccessful; otherwise, <c>false</c>.</param>
        /// <returns><c>true</c> if a new firmware upload was started, otherwise <c>false</c>.</returns>
        public abstract bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion);

        /// <summary>
        /// Creates a file transfer using this interface if <see cref="SupportsFileUpload()"/> returns <c>true</c>.
        /// Otherwise, the method should return <c>null</c>.
        /// </summary>
        /// <param name="token">An optional token to identify the current operation. <c>null</c> will not be used for identification.</param>
        /// <param name="displayName">The name for this file transfer operation to be used in event messages.</param>
        /// <param name="fileName">The target file name to upload to.</param>
        /// <param name="requiredRunlevel">The required run level the ENet device must run at to successfully perform the upload.
        /// The default is <see cref="ENetRunlevel.Normal"/>.</param>
        /// <param name="retryOnError"><c>true</c> if the file transfer should be retried on error; otherwise, <c>false</c>.</param>
        /// <param name="data">The file data to upload.</param>
        /// <param name="initialWaitTime">The number of seconds to wait before sending data to the device. The default is 0.</param>
        /// <returns>The created <see cref="ENetFileTransfer"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fileName"/> is <c>null</c>. - or - <paramref name="data"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException"><paramref name="fileName"/> is empty.</exception>
        protected abstract ENetFileTransfer CreateFileUpload(object token, string displayName, string fileName,
            ENetRunlevel requiredRunlevel, bool retryOnError, byte[] data, int initialWaitTime);

        /// <summary>
        /// Returns the password for decrypting ZIP files which are uploaded to the device.
        /// </summary>
        /// <returns>The password for decrypting ZIP files which are uploaded to the device.</returns>
        protected abstract string GetFirmwarePassword();

        /// <summary>
        /// Determines whether this interface is the entry point for the specified ENet device.
        /// </summary>
        /// <param name="device">The ENet device to check.</param>
        /// <returns><c>true</c> if this interface is the entry point for <paramref name="device"/>, otherwise <c>false</c>.</returns>
        public abstract bool RepresentsInternal(RemoteENetDevice device);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveENetInterface{TIdentifierType}"/> class.
        /// </summary>
        /// <param name="owner">
        /// A reference to the <see cref="DevicesManager"/> instance this <see cref="LiveDeviceInterface{TIdentifierType}"/> object
        /// was created with.
        /// </param>
        /// <param name="device">
        /// The ENet device this interface wraps.
        /// </param>
        /// <param name="liveDeviceType">One of the enum <see cref="LiveDeviceType"/> describing the reception
        /// type for the device.</param>
        /// <exception cref="ArgumentNullException"><paramref name="device"/> is <c>null</c>.</exception>
        protected LiveENetInterface(IDevicesManager owner, RemoteENetDevice device, LiveDeviceType liveDeviceType)
            : base(owner, liveDeviceType)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            this.deviceType = device.DeviceType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveENetInterface{TIdentifierType}"/> class.
        /// </summary>
        /// <param name="owner">
        /// A reference to the <see cref="DevicesManager"/> instance this <see cref="LiveDeviceInterface{TIdentifierType}"/> object
        /// was created with.
        /// </param>
        /// <param name="type">The type of the ENet device.</param>
        /// <param name="liveDeviceType">One of the enum <see cref="LiveDeviceType"/> describing the reception
        /// type for the device.</param>
        protected LiveENetInterface(IDevicesManager owner, ENetDeviceType type, LiveDeviceType liveDeviceType)
            : base(owner, liveDeviceType)
        {
            this.deviceType = type;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the type of the ENet device.
        /// </summary>
        /// <value>The type of the ENet device.</value>
        public ENetDeviceType ENetDeviceType
        {
            get { return this.deviceType; }
        }

        /// <summary>
        /// Gets the current configuration of the device, if any.
        /// </summary>
        /// <value>The current configuration of the device; <c>null</c> if the device is offline.</value>
        /// <remarks>
        /// Meaningful properties from <see cref="IDeviceConfiguration"/> are:
        /// <list type="bullet">
        /// <item>General properties defined in <see cref="DeviceConfigurationIdentificationProperties"/></item>
        /// <item>The fully qualified device name, including the path in the device hierarchy</item>
        /// </list>
        /// </remarks>
        public override IDeviceConfiguration DeviceConfiguration
        {
            get { return this.deviceConfiguration; }
            protected set { this.deviceConfiguration = value; }
        }

        /// <summary>
        /// Enables or disables device notifications for this device. 
        /// </summary>
        /// <returns><c>true</c> if device notifications are enabled; otherwise, <c>false</c>.</returns>
        /// <remarks>This only works when the device is online.</remarks>
        public override bool IsDeviceNotificationEnabled
        {
            get { return this.enableDeviceNotifications; }
            set
            {
                if (value != this.enableDeviceNotifications)
                {
                    this.enableDeviceNotifications = value;

                    var d = this.Device;
                    if (d != null)
                        d.SetEnableDeviceNotification(value);
                }
            }
        }

        /// <summary>
        /// Determines whether the device is currently online.
        /// </summary>
        /// <returns><c>true</c> if the device is connected; otherwise, <c>false</c>.</returns>
        public override bool IsOnline
        {
            get { return this.Device != null; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get
            {
                var d = this.Device;
                return d != null && d.IsConnected;
            }
        }

        /// <summary>
        /// Gets the ENet device this interface represents, if the device is online.
        /// </summary>
        /// <returns>The ENet device this interface is a representative for; <c>null</c> if the device is offline.</returns>
        public RemoteENetDevice Device
        {
            get { return this.device; }
            private set
            {
                this.device = value;
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs when this interface received a device event.
        /// </summary>
        public event EventHandler<ValueEventArgs<ManagedENetDeviceEvent>> OnEvent;

        /// <summary>
        /// Occurs when the connection ownership of this interface is released.
        /// </summary>
        internal event EventHandler<A.ConnectionReleasedEventArgs> ConnectionReleased;

        /// <summary>
        /// Occurs when the value of the <see cref="IsConnected"/> property changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<bool>> IsConnectedChanged;

        /// <summary>
        /// Occurs when a file transfer operation is performed.
        /// </summary>
        /// <remarks>
        /// This event is useful to track when the file upload queue has completed.
        /// </remarks>
        public event EventHandler<ValueEventArgs<object>> FileTransferChanged;

        /// <summary>
        /// Occurs when a file transfer operation reports its state.
        /// </summary>
        public event EventHandler<ENetFileTransferStateEventArgs> FileTransferStateChanged;

        /// <summary>
        /// Occurs when a file transfer operation reports progress and other important statistics.
        /// </summary>
        public event EventHandler<ENetFileTransferStatisticsEventArgs> FileTransferStatisticsChanged;

        #endregion Events

        #region Methods

        /// <summary>
        /// Determines whether the specified device is represented by an <see cref="IManagedENetInterface"/> object.
        /// </summary>
        /// <param name="device">The device to check.</param>
        /// <returns><c>true</c> if the device is represented by the interface, otherwise, <c>false</c>.</returns>
        public bool Represents(RemoteENetDevice device)
        {
            return this.RepresentsInternal(device);
        }

        #region File Transfer

        /// <summary>
        /// Uploads all files contained in the specified ZIP file.
        /// </summary>
        /// <param name="token">An optional token to identify the current operation. <c>null</c> will not be used for identification.</param>
        /// <param name="displayName">The name for this file transfer operation to be used in event messages.</param>
        /// <param name="retryOnError"><c>true</c> if the file transfers should be retried on error; otherwise, <c>false</c>.</param>
        /// <param name="zipStream">The stream containing the contents of the ZIP file.</param>
        /// <param name="cancelPendingSame">
        /// <c>true</c> if a pending upload operation of the same target file name should be cancelled first; otherwise, <c>false</c>.
        /// </param>
        /// <returns><c>true</c> if the transfer was started; otherwise, <c>false</c>.</returns>
        public bool EnqueueFirmwareUpload(object token, string displayName, bool retryOnError, Stream zipStream, bool cancelPendingSame)
        {
            // Transfers are collected first and only enqueued after the whole archive parsed, so a
            // bad manifest or missing entry leaves the queue untouched and returns false.
            var transfers = new List<ENetFileTransfer>();

            // Extract and parse the transfer manifest
            try
            {
                using (ZipFile zip = ZipFile.Read(zipStream))
                {
                    // The password must be set before any entry is opened, because each OpenReader
                    // call decrypts with it.
                    zip.Password = this.GetFirmwarePassword();

                    // Get the manifest from the ZIP file
                    ZipEntry ze = null;

                    // The manifest name is matched case-insensitively by upper-casing both sides,
                    // so "manifest.txt" and "Manifest.Txt" both qualify; the first match wins.
                    for (int i = 0; i < zip.Count; i++)
                    {
                        ZipEntry ze2 = zip[i];
                        if (ze2.FileName.ToUpperInvariant() == "MANIFEST.TXT")
                        {
                            ze = ze2;
                            break;
                        }
                    }

                    // An archive without a manifest uploads nothing and reports false.
                    if (ze == null)
                        return false;

                    // Read the transfer manifest
                    using (var manifestStream = ze.OpenReader())
                    {
                        StreamReader sr = new StreamReader(manifestStream);

                        string line;
                        // One 16 KB buffer is reused for copying every entry named in the
                        // manifest.
                        byte[] buffer = new byte[16384];

                        while ((line = sr.ReadLine()) != null)
                        {
                            // Columns are split on spaces with empty entries dropped, so repeated
                            // spaces are allowed, but a blank line gives zero columns and rejects
                            // the whole manifest.
                            string[] lineParts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (lineParts.Length != 2 && lineParts.Length != 3)
                            {
                                // Invalid manifest, wrong number of columns
                                return false;
                            }

                            // The entry name is upper-cased to match the case-insensitive lookup
                            // below; the target name keeps its case and is passed on as written.
                            string zipEntryFileName = lineParts[0].ToUpperInvariant();
                            string targetFileName = lineParts[1];

                            int initialWaitTime = 0;
                            if (lineParts.Length == 3)
                            {
                                // The optional third column is in milliseconds and is rounded up
                                // to whole seconds, for example 1500 becomes 2 and 1 becomes 1. A
                                // non-numeric value throws and ends up as a false return.
                                initialWaitTime = Convert.ToInt32(Math.Ceiling(int.Parse(lineParts[2]) / 1000.0));
                            }

                            // Find the actual ZipEntry.
                            ZipEntry fileZipEntry = null;
                            for (int i = 0; i < zip.Count; i++)
                            {
                                ZipEntry fileZipEntry2 = zip[i];
                                if (fileZipEntry2.FileName.ToUpperInvariant() == zipEntryFileName)
                                {
                                    fileZipEntry = fileZipEntry2;
                                    break;
                                }
                            }

                            if (fileZipEntry == null)
                            {
                                // Invalid manifest, file does not exist in ZIP
                                return false;
                            }

                            // Copy the data to a MemoryStream
                            byte[] data;
                            using (var fileZipEntryStream = fileZipEntry.OpenReader())
                            using (MemoryStream ms = new MemoryStream())
                            {
                                int read;
                                while ((read = fileZipEntryStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    ms.Write(buffer, 0, read);
                                }

                                data = ms.ToArray();
                            }

                            // Upload high runlevel configs first, as they will restart the device and delete all other uploads
                            bool isHighRunlevel = targetFileName.Contains("/BOOT/");

                            // Create a file upload instance using this ENet interface
                            var transfer = this.CreateFileUpload(token,
                                isHighRunlevel ? "Firmware update" : displayName,
                                targetFileName, isHighRunlevel ? ENetRunlevel.Configuration : ENetRunlevel.Normal,
                                retryOnError, data, initialWaitTime);

                            // A null transfer means the subclass does not support uploads; that
                            // line is skipped rather than failing the manifest.
                            if (transfer != null)
                            {
                                // Firmware Current -> Firmware DA must already be transmitted. Bundle Current -> Bundle DA as last.
                                if (isHighRunlevel)
                                    transfers.Insert(0, transfer);
                                else
                                    transfers.Add(transfer);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            for (int i = 0; i < transfers.Count; i++)
            {
                var transfer = transfers[i];
                if (transfer != null)
                {
                    lock (this.currentFileTransferLock)
                    {
                        // Cancelling inside the same lock as the enqueue keeps another thread from
                        // slipping in a transfer with the same name in between.
                        if (cancelPendingSame)
                            this.CancelFileTransfers(transfer.FileName);

                        this.fileTransferQueue.Enqueue(transfer);
                    }
                }
            }

            // This starts the first queued transfer if none is running; if one is running it only
            // clears a finished one.
            this.HandleTransferComplete();

            return true;
        }

        /// <summary>
        /// Enqueues a new file upload.
        /// </summary>
        /// <param name="token">An optional token to identify the current operation. <c>null</c> will not be used for identification.</param>
        /// <param name="displayName">The name for this file transfer operation to be used in event messages.</param>
        /// <param name="fileName">The target file name to upload to.</param>
        /// <param name="requiredRunlevel">The required run level the ENet device must run at to successfully perform the upload.
        /// The default is <see cref="ENetRunlevel.Normal"/>.</param>
        /// <param name="retryOnError"><c>true</c> if the file transfer should be retried on error; otherwise, <c>false</c>.</param>
        /// <param name="data">The file data to upload.</param>
        /// <param name="cancelPendingSame">
        /// <c>true</c> if a pending upload operation of the same target file name should be cancelled first; otherwise, <c>false</c>.
        /// </param>
        /// <exception cref="ArgumentException"><paramref name="fileName"/> is empty or contains only whitespace characters.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="fileName"/> or <paramref name="data"/> is <c>null</c>.</exception>
        public void EnqueueFileUpload(object token, string displayName, string fileName, ENetRunlevel requiredRunlevel,
            bool retryOnError, byte[] data, bool cancelPendingSame)
        {
            // The initial wait is always zero for single uploads.
            var transfer = this.CreateFileUpload(token, displayName, fileName, requiredRunlevel, retryOnError, data, 0);
            // When uploads are unsupported the creator returns null and the call does nothing,
            // with no event.
            if (transfer != null)
            {
                lock (this.currentFileTransferLock)
                {
                    if (cancelPendingSame)
                        this.CancelFileTransfers(fileName);

                    this.fileTransferQueue.Enqueue(transfer);
                }

                // Called outside the lock, because it takes the lock itself and raises events that
                // must not fire while it is held.
                this.HandleTransferComplete();
            }
        }

        /// <summary>
        /// Cancels all pending file transfer operations.
        /// </summary>
        public void CancelFileTransfers()
        {
            // The running transfer is copied under the lock and cancelled outside it, so a slow
            // cancel does not block the queue.
            ENetFileTransfer transfer;

            lock (this.currentFileTransferLock)
            {
                while (this.fileTransferQueue.Count > 0)
                {
                    (this.fileTransferQueue.Dequeue() as IDisposable)?.Dispose();
                }

                transfer = this.currentFileTransfer;
            }

            // This operation might take some time
            transfer?.CancelOperation();
        }

        /// <summary>
        /// Removes all pending file transfer operations with the specified target file name from the queue.
        /// </summary>
        /// <param name="fileName">The target file name of the transfers to remove.</param>
        private void CancelFileTransfers(string fileName)
        {
            // Callers must already hold currentFileTransferLock. The queue is drained and rebuilt
            // so the surviving transfers keep their relative order. The running transfer is never
            // touched here.
            var remaining = new List<ENetFileTransfer>();

            while (this.fileTransferQueue.Count > 0)
            {
                var transfer = this.fileTransferQueue.Dequeue();
                if (transfer.FileName != fileName)
                    remaining.Add(transfer);
                else
                    (transfer as IDisposable)?.Dispose();
            }

            for (int i = 0; i < remaining.Count; i++)
            {
                this.fileTransferQueue.Enqueue(remaining[i]);
            }
        }

        /// <summary>
        /// Determines whether a file upload is currently running.
        /// </summary>
        /// <returns><c>true</c> if a file upload is currently running; otherwise, <c>false</c>.</returns>
        public bool IsFileTransferRunning()
        {
            lock (this.currentFileTransferLock)
            {
                return this.currentFileTransfer != null;
            }
        }

        /// <summary>
        /// Gets the statistics event arguments for the currently running file upload.
        /// </summary>
        /// <returns>
        /// Returns a <see cref="ENetFileTransferStatisticsEventArgs"/> object if a file upload is currently running; otherwise, <c>null</c>.
        /// </returns>
        public ENetFileTransferStatisticsEventArgs GetLastFileTransferStatisticsEventArgs()
        {
            lock (this.currentFileTransferLock)
            {
                // A new args object is built on each call from the running transfer's current
                // values, so it is a snapshot, not a live view.
                return this.currentFileTransfer == null ? null
                                  : new ENetFileTransferStatisticsEventArgs(this.currentFileTransfer.GetState(),
                                      this.currentFileTransfer.Token,
                                      this.currentFileTransfer.DisplayName,
                                      this.currentFileTransfer.BytesTransferred,
                                      this.currentFileTransfer.BytesTotal,
                                      this.currentFileTransfer.TotalTransferTime);
            }
        }

        /// <summary>
        /// Gets the last error message when trying to transfer the file via ENet or an empty string.
        /// </summary>
        public string GetLastFileTransferErrorMessage()
        {
            // Holds the message of the last failed transfer and is never cleared by a later
            // success; before any failure it is null.
            return this.lastFileTransferErrorMessage;
        }

        #endregion File Transfer

        #region Misc Operations

        /// <summary>
        /// Resets the device.
        /// </summary>
        /// <returns><c>true</c> if the device request was sent, otherwise <c>false</c>.</returns>
        public bool ResetDevice()
        {
            return this.Device?.ResetDevice() ?? false;
        }

        /// <summary>
        /// Sets the <see cref="ENetRunlevel"/> of the device.
        /// </summary>
        /// <param name="runlevel">The new <see cref="ENetRunlevel"/>.</param>
        /// <returns><c>true</c> if the device request was sent, otherwise <c>false</c>.</returns>
        public bool SetRunlevel(ENetRunlevel runlevel)
        {
            var d = this.Device;
            return d == null ? false : d.SetRunlevel(runlevel);
        }

        /// <summary>
        /// This method checks for new firmwares and logs a warning message for critical updates.
        /// </summary>
        /// <remarks>
        /// Override this method to specify a different firmware update checking mechanism.
        /// </remarks>
        public override void NotifyAboutFirmwareUpdates()
        {
            if (this.IsFirmwareUpdateAvailable(out var isCriticalUpdate, out var newerVersion))
            {
                if (isCriticalUpdate)
                {
                    // DeviceConfiguration is null while the device is offline, so the name is then
                    // left empty.
                    var configuration = this.DeviceConfiguration;
                    string name = configuration?.GetPropertyValue(configuration.NameProperty);
                    this.log.Warn(string.Format("There is a critical firmware update available for this device.\n\nVersion: {0}\nDevice type: {1}\nDevice name: {2}\n\n" +
                        "Please check bug reports in Mantis and immediately update the firmware of the device!", newerVersion, this.ENetDeviceType, name));
                }
            }
        }

        #endregion Misc Operations

        /// <summary>
        /// Called when <see cref="IsConnected"/> is changed.
        /// </summary>
        /// <param name="isConnected">Determines whether the remote device is still connected.</param>
        protected virtual void OnIsConnectedChanged(bool isConnected)
        {
        }
        /// <summary>
        /// Switches the interface to a new connection object or to offline (null). The old device's
        /// hooks are removed and its owner is told before the reference is replaced, so no events
        /// from the old connection reach this interface afterwards.
        /// </summary>
        protected internal void SetDevice(RemoteENetDevice device)
        {
            // Simply compare the pointers, both objects must be the same
            if (System.Object.ReferenceEquals(device, this.Device))
                return;

            // Reset these hooks first and remove our reference from the previous
            // connection object.
            if (this.Device != null)
            {
                this.Device.SetEnableDeviceNotification(false);
                this.Device.NotificationButtonPressed -= HandleDeviceNotificationOccurred;
                this.Device.IsConnectedChanged -= HandleIsConnectedChanged;

                lock (this.lockObject)
                {
                    // The current owner is told about the device it loses, under the ownership
                    // lock so a concurrent acquire cannot interleave.
                    this.latestConnectionOwner?.ForceGiveBackDevice(this.Device);
                }
            }

            this.Device = device;
            if (this.Device != null)
            {
                // The mute state is copied before the online change fires, so listeners already
                // see a device with the right mute setting.
                this.Device.IsMuted = this.IsMuted;
            }
            this.OnIsOnlineChanged(System.EventArgs.Empty);

            if (this.Device == null)
            {
                // Configuration is cleared before the Offline event so handlers see a consistent
                // offline state.
                this.DeviceConfiguration = null;

                this.HandleDeviceEvent(ManagedENetDeviceEvent.Offline);

                ((A.IReleasableConnection)this).ReleaseCurrentUser();
                return;
            }

            // The configuration is set before the Online event so handlers can read it.
            this.DeviceConfiguration = this.Device.DeviceConfiguration;

            this.HandleDeviceEvent(ManagedENetDeviceEvent.Online);

            this.Device.NotificationButtonPressed += HandleDeviceNotificationOccurred;
            // The notification setting kept while offline is re-applied to each new connection.
            this.Device.SetEnableDeviceNotification(this.enableDeviceNotifications);
            this.Device.IsConnectedChanged += HandleIsConnectedChanged;

            // Set the device for all cached objects
            lock (this.currentFileTransferLock)
            {
                // Queued and running transfers get the new connection, so uploads continue after a
                // reconnect.
                this.currentFileTransfer?.Initialize(device);

                foreach (var fileTransfer in this.fileTransferQueue)
                {
                    fileTransfer.Initialize(device);
                }
            }
        }

        /// <summary>
        /// This interface as an owner never gives up a connection when asked.
        /// </summary>
        bool IEnetDeviceUser.RequestGiveBackDevice(IRemoteENetDevice device)
        {
            // This method will not be considered
            return false;
        }

        void IEnetDeviceUser.ForceGiveBackDevice(IRemoteENetDevice device)
        {
            // This method will not be considered
        }

        private void OnConnectionRemoved()
        {
            lock (this.lockObject)
            {
                // The owner is only told to let go when it is some other object, not this
                // interface.
                if (!object.ReferenceEquals(this, this.latestConnectionOwner))
                {
                    this.latestConnectionOwner?.ForceGiveBackDevice(this.Device);
                }
            }
        }

        /// <summary>
        /// Attempts to acquire this interface as a connection owner.
        /// </summary>
        /// <param name="bridge">the connection bridge requesting connection ownership</param>
        /// <param name="device">On success, the device of the interface which becomes the new specified owner</param>
        /// <returns>true if the connection was acquired.</returns>
        bool IManagedENetInterfaceInternal.TryRequestRemoteDevice(IEnetDeviceUser bridge, out IRemoteENetDevice device)
        {
            if (bridge == null)
                throw new ArgumentNullException("bridge");

            lock (this.lockObject)
            {
                // A repeated request by the current owner succeeds again and returns the current
                // device, which may be null.
                if (object.ReferenceEquals(bridge, this.latestConnectionOwner))
                {
                    device = this.Device;
                    return true;
                }

                // Ownership passes only when there is no owner or the current owner agrees to
                // release, and only while the device is online.
                if (this.latestConnectionOwner == null || this.latestConnectionOwner.RequestGiveBackDevice(this.Device))
                {
                    var d = this.Device;
                    if (d != null)
                    {
                        this.latestConnectionOwner = bridge;
                        device = d;
                        return true;
                    }
                }
            }

            device = null;
            return false;
        }

        /// <summary>
        /// Releases ENet connection ownership in order to use file transfer functionality.
        /// </summary>
        void IManagedENetInterfaceInternal.GiveBackRemoteDevice(ref IRemoteENetDevice device)
        {
            // A null device is a no-op: nothing is released and no event fires.
            if (device != null)
            {
                var d = this.Device;
                // A device is accepted when the interface is offline, even though it cannot be
                // compared.
                if (d != null && !object.ReferenceEquals(device, d))
                    throw new ArgumentException("The connection specified is not attached to this object.", nameof(device));

                IEnetDeviceUser latestOwner;
                lock (this.lockObject)
                {
                    // The caller's reference is cleared so it cannot keep using a connection it
                    // gave back.
                    device = null;
                    latestOwner = this.latestConnectionOwner;
                    this.latestConnectionOwner = null;
                }
                // The release event fires outside the lock with the previous owner, which may be
                // null.
                this.HandleConnectionClaimed(latestOwner);
            }
        }

        private void HandleDeviceNotificationOccurred(object sender, EventArgs e)
        {
            this.OnDeviceNotificationOccured();
        }

        private void HandleIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            // A lost connection runs the same ReleaseCurrentUser step as going offline, before subclasses and
            // listeners are told.
            if (!e.NewValue)
            {
                ((A.IReleasableConnection)this).ReleaseCurrentUser();
            }

            this.OnIsConnectedChanged(e.NewValue);

            this.IsConnectedChanged?.Invoke(this, e);
        }

        private void HandleDeviceEvent(ManagedENetDeviceEvent tev)
        {
            this.OnEvent?.Invoke(this, new ValueEventArgs<ManagedENetDeviceEvent>(tev));
        }

        private void HandleConnectionClaimed(IEnetDeviceUser previousOwner)
        {
            this.ConnectionReleased?.Invoke(this, new A.ConnectionReleasedEventArgs(previousOwner));
        }

        /// <summary>
        /// Called after each enqueue and each finished transfer. The first part retires a completed
        /// or failed transfer and may requeue it; the second starts the next one. Only one transfer
        /// runs at a time.
        /// </summary>
        private void HandleTransferComplete()
        {
            bool hadAFileTransfer = false;
            object token = null;

            lock (this.currentFileTransferLock)
            {
                // Dispose any completed transfer
                if (this.currentFileTransfer != null)
                {
                    var state = this.currentFileTransfer.GetState();

                    if (state == ENetFileTransferState.Completed || state == ENetFileTransferState.Failed)
                    {
                        // A retry is a fresh transfer with the same data, placed at the end of the
                        // queue, so other pending transfers run first. The retry itself is not
                        // retried, so a failing upload is tried twice at most.
                        if (state == ENetFileTransferState.Failed && this.currentFileTransfer.RetryOnError)
                        {
                            var transfer = this.CreateFileUpload(this.currentFileTransfer.Token, this.currentFileTransfer.DisplayName,
                                this.currentFileTransfer.FileName, this.currentFileTransfer.RequiredRunlevel,
                                false, this.currentFileTransfer.GetData(), this.currentFileTransfer.InitialWaitTime);

                            if (transfer != null)
                                this.fileTransferQueue.Enqueue(transfer);
                        }

                        (this.currentFileTransfer as IDisposable)?.Dispose();
                        this.currentFileTransfer.ReadyToTransfer -= this.HandleReadyToTransferNextBlock;
                        this.currentFileTransfer.StateChanged -= this.HandleFileTransferStateChanged;
                        this.currentFileTransfer.StatisticsChanged -= this.HandleFileTransferStatisticsChanged;

                        // Cleared only for Completed or Failed; a transfer in any other state
                        // stays current and blocks the queue.
                        this.currentFileTransfer = null;
                        hadAFileTransfer = true;
                    }
                }
            }

            if (hadAFileTransfer)
            {
                // Fire this out of the lock
                hadAFileTransfer = false;
                // A null token signals that the previous transfer has ended.
                this.FireFileTransferChanged(new ValueEventArgs<object>(null));
            }

            lock (this.currentFileTransferLock)
            {
                // Start a new operation if needed and possible
                if (this.currentFileTransfer == null && this.fileTransferQueue.Count > 0)
                {
                    hadAFileTransfer = true;
                    var transfer = this.fileTransferQueue.Dequeue();
                    this.currentFileTransfer = transfer;

                    transfer.ReadyToTransfer += this.HandleReadyToTransferNextBlock;
                    transfer.StateChanged += this.HandleFileTransferStateChanged;
                    transfer.StatisticsChanged += this.HandleFileTransferStatisticsChanged;

                    token = transfer.Token;

                    // Before a transfer uses the connection, any other owner is told to release
                    // it; afterwards ownership is handed back through K.
                    this.OnConnectionRemoved();
                    // StartTransfer runs while the lock is held, so its handlers run under the
                    // lock too; the lock object is reentrant on the same thread.
                    transfer.StartTransfer();
                    IRemoteENetDevice device = this.Device;
                    (this as IManagedENetInterfaceInternal).GiveBackRemoteDevice(ref device);
                }
            }

            if (hadAFileTransfer)
                this.FireFileTransferChanged(new ValueEventArgs<object>(token));
        }

        private void FireFileTransferChanged(ValueEventArgs<object> e)
        {
            this.FileTransferChanged?.Invoke(this, e);
        }

        private void HandleFileTransferStatisticsChanged(object sender, EventArgs e)
        {
            var handler = this.FileTransferStatisticsChanged;
            if (handler != null)
            {
                var fileTransfer = (ENetFileTransfer)sender;

                handler(this, new ENetFileTransferStatisticsEventArgs(fileTransfer.GetState(), fileTransfer.Token,
                    fileTransfer.DisplayName, fileTransfer.BytesTransferred, fileTransfer.BytesTotal, fileTransfer.TotalTransferTime));
            }
        }

        private void HandleFileTransferStateChanged(object sender, ValueChangedEventArgs<ENetFileTransferState> e)
        {
            var newState = e.NewValue;

            // The error message is stored before the state event fires, so handlers can already
            // read it.
            if (newState == ENetFileTransferState.Failed)
                this.lastFileTransferErrorMessage = ((ENetFileTransfer)sender).GetLastErrorMessage();

            this.FileTransferStateChanged?.Invoke(this, new ENetFileTransferStateEventArgs(newState, ((ENetFileTransfer)sender).Token));

            // Finishing a transfer triggers the next one from here; without this call the queue
            // would stall after the first transfer.
            if (newState == ENetFileTransferState.Completed || newState == ENetFileTransferState.Failed)
                this.HandleTransferComplete();
        }

        private void HandleReadyToTransferNextBlock(object sender, EventArgs e)
        {
            var file = (ENetFileTransfer)sender;

            // Each block takes the connection from other owners, sends, and releases ownership
            // again, so other users can use the connection between blocks.
            this.OnConnectionRemoved();
            file.TransferNextBlock();
            IRemoteENetDevice device = this.Device;
            (this as IManagedENetInterfaceInternal).GiveBackRemoteDevice(ref device);
        }

        void IManagedENetInterfaceInternal.AddBusInterface(ILiveBusInterface busInterface, IENetFunctionalInterface context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));


            // The bus interface is added to a copy of the current list, then the whole list is
            // reassigned; duplicates are not checked.
            this.SetInterfaces(new List<ILiveBusInterface>(this.BusInterfaces) { busInterface });
        }

        void IManagedENetInterfaceInternal.ResetBusInterfaces()
        {
            this.ResetBusInterfaces();
        }

        /// <summary>
        /// The connection's current user is let go, as when it hands the connection back.
        /// </summary>
        void A.IReleasableConnection.ReleaseCurrentUser()
        {
            IEnetDeviceUser latestOwner;
            lock (this.lockObject)
            {
                latestOwner = this.latestConnectionOwner;
                this.latestConnectionOwner = null;
            }

            if (latestOwner != null)
                this.HandleConnectionClaimed(latestOwner);
        }

        /// <summary>
        /// Gets a value indicating whether the device provides a web interface; none by default.
        /// </summary>
        public virtual bool HasWebInterface
        {
            get { return false; }
        }

        IRemoteENetDevice IManagedENetInterface.Device
        {
            get { return this.Device; }
        }

        bool IManagedENetInterface.Represents(IRemoteENetDevice device)
        {
            return this.Represents(device as RemoteENetDevice);
        }

        bool ILiveENetInterface<TIdentifierType>.RepresentsInternal(IRemoteENetDevice device)
        {
            return this.RepresentsInternal(device as RemoteENetDevice);
        }

        bool IManagedENetInterface.IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out IVersionNo newerVersion)
        {
            var result = this.IsFirmwareUpdateAvailable(out isCriticalUpdate, out VersionNo version);
            newerVersion = version;
            return result;
        }

        #endregion Methods
    }
}
