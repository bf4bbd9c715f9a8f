using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

using Ionic.Zip;
using log4net;

using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;

using LiveDeviceType = Torverex.Devices.Contracts.Internal.DeviceManagement.LiveDeviceType;
using ILiveInterface = Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveInterface;

using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;

namespace Torverex.Devices.LiveDevices {
	/// <summary>Base class for live ENet devices.</summary>
	internal abstract class LiveENetDevice<T>: LiveDeviceBase<T>, Torverex.Devices.Contracts.Internal.Enet.Management.ILiveENetInterface<T>, ILiveDevice<T>, ILiveDevice, IManagedENetInterface, ILiveInterface, IInternalLiveENetDevice, IDeviceAccessor, IConnectionBasedLiveInterface {
		/// <summary>Synchronizes access to the current device accessor.</summary>
		private readonly Object deviceAccessLock = new Object();
		
		/// <summary>Synchronizes access to the file transfers.</summary>
		private readonly Object fileTransferLock = new Object();
		
		/// <summary>Stores all enqueued ENet file transfers.</summary>
		private readonly Queue<ENetFileTransfer> pendingFileTransfers = new Queue<ENetFileTransfer>();
		
		/// <summary>Provides a log of any errors that occurred during file transfers.</summary>
		private readonly ILog errorLog = LogManager.GetLogger(typeof(LiveENetDevice<T>));
		
		/// <summary>Provides information about the file transfers.</summary>
		private readonly ILog infoLog = LogManager.GetLogger(typeof(LiveENetDevice<T>));
		
		/// <summary>Stores the currently running ENet file transfer.</summary>
		private ENetFileTransfer currentFileTransfer;
		
		/// <summary>Stores the error message of the last file transfer or operation that failed.</summary>
		private String lastErrorMessage;
		
		/// <summary>Allows to access the current device while assuring that it is not discarded while it is accessed.</summary>
		private IDeviceAccessor deviceAccessor;
		
		/// <summary>Stores whether device notification is enabled.</summary>
		private Boolean isDeviceNotificationEnabled;
		
		/// <summary>Stores the device type.</summary>
		private readonly ENetDeviceType deviceType;
		
		/// <summary>Provides access to the device configuration.</summary>
		private IDeviceConfiguration deviceConfiguration;
		
		/// <summary>Provides access to the physical device.</summary>
		private IRemoteENetDevice device;
		
		/// <summary>Initializes a new instance based on a specific ENet device.</summary>
		/// <param name="devicesManager">Provides access to all relevant devices.</param>
		/// <param name="dev">Specifies the existing ENet device to use.</param>
		/// <param name="liveDeviceType">Specifies the LiveDevice type.</param>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="dev" /> is <see langword="null" />.</exception>
		protected LiveENetDevice(IDevicesManager devicesManager, IRemoteENetDevice dev, LiveDeviceType liveDeviceType)
			: base(devicesManager, liveDeviceType) {
			if (dev == null) {
				throw new ArgumentNullException("dev");
			}
			// The type is taken from the device once and never changes, even when SetDevice
			// attaches another device later.
			deviceType = dev.DeviceType;
		}
		
		/// <summary>Initializes a new instance not based on any existing physical device.</summary>
		/// <param name="devicesManager">Provides access to all relevant devices.</param>
		/// <param name="deviceType">Specifies the ENet device type.</param>
		/// <param name="liveDeviceType">Specifies the LiveDevice type.</param>
		protected LiveENetDevice(IDevicesManager devicesManager, ENetDeviceType deviceType, LiveDeviceType liveDeviceType)
			: base(devicesManager, liveDeviceType) {
			this.deviceType = deviceType;
		}
		
		/// <summary>Gets whether a Web interface is available.</summary>
		public abstract Boolean HasWebInterface { get; }
		
		/// <summary>Gets the device type of the ENet device.</summary>
		public ENetDeviceType ENetDeviceType {
			get {
				return deviceType;
			}
		}
		
		/// <summary>Gets the loaded configuration of the live device.</summary>
		/// <value>Returns the device configuration or <see langword="null" />.</value>
		/// <remarks>The value of the property is <see langword="null" /> while the configuration
		/// is not loaded. After the loading is complete the configuration object, that is provided by the
		/// virtual device, is returned. If the device is no longer available the value of the property is
		/// <see langword="null" />.</remarks>
		public override IDeviceConfiguration DeviceConfiguration {
			get {
				return deviceConfiguration;
			}
			protected set {
				deviceConfiguration = value;
			}
		}
		
		/// <summary>Gets or sets whether device notification is enabled.</summary>
		public override Boolean IsDeviceNotificationEnabled {
			get {
				return isDeviceNotificationEnabled;
			}
			set {
				if (value != isDeviceNotificationEnabled) {
					isDeviceNotificationEnabled = value;
					// The value is only forwarded when it changes. While offline it is kept here
					// and applied later by SetDevice.
					Device?.SetEnableDeviceNotification(value);
				}
			}
		}
		
		/// <summary>Gets whether the live device is online.</summary>
		public override Boolean IsOnline {
			get {
				// Online only means that a device is attached. IsConnected also requires that
				// device's own connection.
				return Device != null;
			}
		}
		
		/// <summary>Gets whether the live device is connected.</summary>
		public Boolean IsConnected {
			get {
				return Device != null && Device.IsConnected;
			}
		}
		
		/// <summary>Gets the device instance or <see langword="null" />.</summary>
		public IRemoteENetDevice Device {
			get {
				return device;
			}
			private set {
				device = value;
			}
		}
		
		/// <summary>Occurs when the ENet device state or error state changed.</summary>
		public event EventHandler<ValueEventArgs<ManagedENetDeviceEvent>> OnEvent;
		
		/// <summary>Occurs when the access to the device has been released.</summary>
		internal event EventHandler<DeviceAccessEventArgs> DeviceAccessReleased;
		
		/// <summary>Occurs when the connection state of the device changed.</summary>
		public event EventHandler<ValueChangedEventArgs<Boolean>> IsConnectedChanged;
		
		/// <summary>Occurs when the current file transfer changed.</summary>
		public event EventHandler<ValueEventArgs<Object>> FileTransferChanged;
		
		/// <summary>Occurs when the file transfer state changed.</summary>
		public event EventHandler<ENetFileTransferStateEventArgs> FileTransferStateChanged;
		
		/// <summary>Occurs when the file transfer statistics changed.</summary>
		public event EventHandler<ENetFileTransferStatisticsEventArgs> FileTransferStatisticsChanged;
		
		/// <summary>Gets whether the device supports file uploads.</summary>
		public abstract Boolean SupportsFileUpload();
		
		/// <summary>Enqueues transferring a firmware image.</summary>
		/// <param name="token">Specifies an arbitrary object that is used to discriminate the type of transfer
		/// (optional).</param>
		/// <param name="displayName">Specifies a display name to use (optional).</param>
		/// <param name="retryOnError">Specifies whether the transfer should be retried once if an error
		/// occurs.</param>
		/// <param name="fileStream">Specifies a stream containing the firmware upload or software upload
		/// descriptor file.</param>
		/// <param name="cancelPendingSame">Specifies whether pending file transfers with the same name should
		/// be canceled.</param>
		/// <returns><see langword="true" /> if the operation succeed, <see langword="false" /> otherwise.</returns>
		public Boolean EnqueueFirmwareUpload(Object token, String displayName, Boolean retryOnError, Stream fileStream, Boolean cancelPendingSame) {
			List<ENetFileTransfer> list = new List<ENetFileTransfer>();
			try {
				if (ZipFile.IsZipFile(fileStream, false)) {
					if (!AddArchiveFileTransfers(list, token, fileStream, displayName, retryOnError)) {
						return false;
					}
				} else if (!AddRawFileTransfer(list, token, fileStream, displayName, retryOnError)) {
					return false;
				}
			} catch (Exception) {
				return false;
			}
			// Transfers are only enqueued after the whole input was parsed successfully. A
			// rejected archive therefore leaves the queue untouched.
			for (Int32 i = 0; i < list.Count; i++) {
				ENetFileTransfer eNetFileTransfer = list[i];
				if (eNetFileTransfer != null) {
					lock (fileTransferLock) {
						// Pending transfers are cancelled per entry, inside the loop. An earlier
						// entry of this same batch with the same target name is therefore removed
						// by a later one.
						if (cancelPendingSame) {
							RemovePendingFileTransfers(eNetFileTransfer.FileName);
						}
						pendingFileTransfers.Enqueue(eNetFileTransfer);
					}
				}
			}
			// The queue is processed outside the lock, because starting a transfer raises events
			// to outside handlers.
			ProcessFileTransferQueue();
			return true;
		}
		
		/// <summary>Enqueues transferring a binary file.</summary>
		/// <param name="token">Specifies an arbitrary object that is used to discriminate the type of transfer
		/// (optional).</param>
		/// <param name="displayName">Specifies a display name to use (optional).</param>
		/// <param name="fileName">Specifies the target file name.</param>
		/// <param name="requiredRunlevel">Specifies the minimum required runlevel the target
		/// device must be set to before starting the file transfer.</param>
		/// <param name="retryOnError">Specifies whether the transfer should be retried once if an error
		/// occurs.</param>
		/// <param name="data">Specifies the data to transfer.</param>
		/// <param name="cancelPendingSame">Specifies whether pending file transfers with the same name should
		/// be canceled.</param>
		public void EnqueueFileUpload(Object token, String displayName, String fileName, ENetRunlevel requiredRunlevel, Boolean retryOnError, Byte[] data, Boolean cancelPendingSame) {
			// Single-file uploads start without an initial wait. If CreateFileTransfer returns
			// null, nothing is queued, and pending transfers with the same name are also left in
			// place.
			ENetFileTransfer eNetFileTransfer = CreateFileTransfer(token, displayName, fileName, requiredRunlevel, retryOnError, data, 0);
			if (eNetFileTransfer != null) {
				lock (fileTransferLock) {
					if (cancelPendingSame) {
						RemovePendingFileTransfers(fileName);
					}
					pendingFileTransfers.Enqueue(eNetFileTransfer);
				}
				ProcessFileTransferQueue();
			}
		}
		
		/// <summary>Cancels all ENet file transfer(s).</summary>
		public void CancelFileTransfers() {
			ENetFileTransfer eNetFileTransfer;
			lock (fileTransferLock) {
				while (pendingFileTransfers.Count > 0) {
					((pendingFileTransfers.Dequeue() as IDisposable))?.Dispose();
				}
				eNetFileTransfer = currentFileTransfer;
			}
			eNetFileTransfer?.CancelOperation();
		}
		
		/// <summary>Gets whether a file transfer is currently in progress.</summary>
		public Boolean IsFileTransferRunning() {
			lock (fileTransferLock) {
				return currentFileTransfer != null;
			}
		}
		
		/// <summary>Gets the last received ENet file transfer statistics event arguments or
		/// <see langword="null" />.</summary>
		public ENetFileTransferStatisticsEventArgs GetLastFileTransferStatisticsEventArgs() {
			lock (fileTransferLock) {
				// All statistics are read under the lock so they come from the same current
				// transfer.
				return (currentFileTransfer == null) ? null : new ENetFileTransferStatisticsEventArgs(currentFileTransfer.GetState(), currentFileTransfer.Token, currentFileTransfer.DisplayName, currentFileTransfer.BytesTransferred, currentFileTransfer.BytesTotal, currentFileTransfer.TotalTransferTime);
			}
		}
		
		/// <summary>Gets the error message of the last file transfer or operation that failed.</summary>
		public String GetLastFileTransferErrorMessage() {
			return lastErrorMessage;
		}
		
		/// <summary>Resets the device.</summary>
		/// <returns><see langword="true" /> if the operation succeed, <see langword="false" /> otherwise.</returns>
		public Boolean ResetDevice() {
			IRemoteENetDevice device = Device;
			return device != null && device.ResetDevice();
		}
		
		/// <summary>Makes the device change its runlevel.</summary>
		/// <param name="runlevel">Specifies a <see cref="T:Torverex.Devices.Contracts.Internal.Enet.Protocol.ENetRunlevel" /> value.</param>
		/// <returns><see langword="true" /> if the operation succeed, <see langword="false" /> otherwise.</returns>
		public Boolean SetRunlevel(ENetRunlevel runlevel) {
			return Device != null && Device.SetRunlevel(runlevel);
		}
		
		/// <summary>Gets whether a firmware update is available for the device.</summary>
		public abstract Boolean IsFirmwareUpdateAvailable(out Boolean isCriticalUpdate, out IVersionNo newerVersion);
		
		/// <summary>Updates the current control unit with the associated firmware image.</summary>
		/// <returns><see langword="true" /> if the operation succeed, <see langword="false" /> otherwise.</returns>
		/// <remarks>If invoked within the library a the operation should be invoked on a different
		/// thread than the main thread not to block an exclusively locked resource.</remarks>
		public abstract Boolean UpdateFirmware(Object token, Boolean retryOnError, Boolean ignorePreviousVersion);
		
		/// <summary>Produces the information, that a firmware update is available.</summary>
		public override void NotifyAboutFirmwareUpdates() {
			// A warning is logged only for a critical update, and only while a configuration is
			// loaded to supply the name.
			if (IsFirmwareUpdateAvailable(out var isCriticalUpdate, out var newerVersion) && isCriticalUpdate && DeviceConfiguration != null) {
				String text = DeviceConfiguration.GetPropertyValue(DeviceConfiguration.NameProperty);
				errorLog.Warn(String.Format("A{0}r is critical update for {1}. Name={2}", newerVersion, ENetDeviceNames.GetDeviceTypeName(this), text));
			}
		}
		
		/// <summary>Represents the live ENet device - or its predecessor device(s)
		/// - by the provided device.</summary>
		/// <param name="device">Specifies the device to be checked.</param>
		/// <returns><see langword="true" /> if the task succeed, <see langword="false" /> if the device cannot be connected.</returns>
		public Boolean Represents(IRemoteENetDevice device) {
			return RepresentsInternal(device);
		}
		
		/// <summary>Represents the live ENet device - or its predecessor device(s)
		/// - by the provided device.</summary>
		/// <param name="device">Specifies the device to be checked.</param>
		/// <returns><see langword="true" /> if the task succeed, <see langword="false" /> if the device cannot be connected.</returns>
		public abstract Boolean RepresentsInternal(IRemoteENetDevice device);
		
		/// <summary>Creates a file transfer for the device.</summary>
		protected abstract ENetFileTransfer CreateFileTransfer(Object token, String displayName, String fileName, ENetRunlevel requiredRunlevel, Boolean retryOnError, Byte[] data, Int32 initialWaitTime);
		
		/// <summary>Gets the password of firmware archives.</summary>
		protected abstract String GetArchivePassword();
		
		/// <summary>Associates the live device with the specified remote device.</summary>
		protected internal void SetDevice(IRemoteENetDevice newDevice) {
			// Setting the same device again does nothing, so Online or Offline is never raised
			// twice in a row.
			if (newDevice == Device) {
				return;
			}
			if (Device != null) {
				// The old device is detached before the switch so that its events no longer reach
				// this object.
				Device.SetEnableDeviceNotification(false);
				Device.NotificationButtonPressed -= Device_NotificationButtonPressed;
				Device.IsConnectedChanged -= Device_IsConnectedChanged;
				lock (deviceAccessLock) {
					IDeviceAccessor accessor = deviceAccessor;
					if (accessor != null) {
						// Whoever still holds the old device is interrupted so it stops using it.
						accessor.Interrupt(Device);
					}
				}
			}
			Device = newDevice;
			if (Device != null) {
				// The mute state is carried over before OnDeviceChanged is raised, so handlers see
				// the new device already muted as required.
				Device.IsMuted = IsMuted;
			}
			OnDeviceChanged(EventArgs.Empty);
			if (Device == null) {
				DeviceConfiguration = null;
				RaiseEvent(ManagedENetDeviceEvent.Offline);
				((ILiveInterface)this).DisconnectEndpoints();
			} else {
				DeviceConfiguration = Device.DeviceConfiguration;
				RaiseEvent(ManagedENetDeviceEvent.Online);
				Device.NotificationButtonPressed += Device_NotificationButtonPressed;
				// This reapplies the flag that may have changed while offline, because the
				// property setter only forwards it while a device is attached.
				Device.SetEnableDeviceNotification(isDeviceNotificationEnabled);
				Device.IsConnectedChanged += Device_IsConnectedChanged;
				// Running and pending transfers are bound to the new device so they continue on
				// it.
				lock (fileTransferLock) {
					currentFileTransfer?.K(newDevice);
					foreach (ENetFileTransfer transfer in pendingFileTransfers) {
						transfer.K(newDevice);
					}
				}
			}
		}
		
		/// <summary>Called when the connection state of the device changed.</summary>
		protected virtual void OnIsConnectedChanged(Boolean isConnected) {
		}
		
		/// <summary>Creates the transfer of a file that is not an archive.</summary>
		private Boolean AddRawFileTransfer(List<ENetFileTransfer> transfers, Object token, Stream fileStream, String displayName, Boolean retryOnError) {
			try {
				fileStream.Seek(0L, SeekOrigin.Begin);
				Byte[] array;
				using (MemoryStream memoryStream = new MemoryStream()) {
					Byte[] array2 = new Byte[16384];
					Int32 num;
					while ((num = fileStream.Read(array2, 0, array2.Length)) > 0) {
						memoryStream.Write(array2, 0, num);
					}
					array = memoryStream.ToArray();
				}
				String fileName = "NetworkConfig";
				// A non-archive stream is always sent under this fixed target name. It requires
				// the Slave runlevel and uses an initial wait of 2.
				ENetFileTransfer eNetFileTransfer = CreateFileTransfer(token, displayName, fileName, ENetRunlevel.Slave, retryOnError, array, 2);
				if (eNetFileTransfer != null) {
					transfers.Add(eNetFileTransfer);
				}
			} catch (Exception) {
				return false;
			}
			return true;
		}
		
		/// <summary>Creates the transfers of the files listed in the descriptor file of an archive.</summary>
		private Boolean AddArchiveFileTransfers(List<ENetFileTransfer> transfers, Object token, Stream fileStream, String displayName, Boolean retryOnError) {
			try {
				// ZipFile.IsZipFile has already read from the stream, so it is rewound first. A
				// stream that cannot seek throws here and ends in false.
				fileStream.Seek(0L, SeekOrigin.Begin);
				using (ZipFile zipFile = ZipFile.Read(fileStream)) {
					// The password must be set before any entry is opened, because OpenReader
					// decrypts with it.
					zipFile.Password = GetArchivePassword();
					ZipEntry zipEntry = null;
					for (Int32 i = 0; i < zipFile.Count; i++) {
						ZipEntry zipEntry2 = zipFile[i];
						// Entry names are compared case-insensitively, and the first match wins.
						// An archive without this entry is rejected.
						if (zipEntry2.FileName.ToUpperInvariant() == "DESCRIPTORFILE") {
							zipEntry = zipEntry2;
							break;
						}
					}
					if (zipEntry == null) {
						return false;
					}
					using (Stream stream = zipEntry.OpenReader()) {
						StreamReader streamReader = new StreamReader(stream);
						String text;
						Byte[] array = new Byte[16384];
						while ((text = streamReader.ReadLine()) != null) {
							String[] array2 = text.Split(new Char[1] {
								' '
							}, StringSplitOptions.RemoveEmptyEntries);
							// Each descriptor line must have two or three space-separated fields:
							// an entry name, a target file name and an optional wait value. A
							// blank line splits into zero fields, so it also rejects the archive.
							if (array2.Length != 2 && array2.Length != 3) {
								return false;
							}
							String text2 = array2[0].ToUpperInvariant();
							String text3 = array2[1];
							Int32 num = 0;
							if (array2.Length == 3) {
								// The optional third field is divided by 1000 and rounded up, so
								// 2500 gives 3, 1000 gives 1 and 1 gives 1. A non-numeric value
								// makes Int32.Parse throw, the catch below returns false, and the
								// whole archive is rejected.
								num = Convert.ToInt32(Math.Ceiling((Double)Int32.Parse(array2[2]) / 1000.0));
							}
							ZipEntry zipEntry3 = null;
							for (Int32 j = 0; j < zipFile.Count; j++) {
								ZipEntry zipEntry4 = zipFile[j];
								// The entry name from the descriptor was upper-cased above, so
								// this lookup is case-insensitive as well. A missing entry rejects
								// the whole archive.
								if (zipEntry4.FileName.ToUpperInvariant() == text2) {
									zipEntry3 = zipEntry4;
									break;
								}
							}
							if (zipEntry3 == null) {
								return false;
							}
							Byte[] array3;
							using (Stream stream2 = zipEntry3.OpenReader()) {
								using (MemoryStream memoryStream = new MemoryStream()) {
									Int32 num2;
									while ((num2 = stream2.Read(array, 0, array.Length)) > 0) {
										memoryStream.Write(array, 0, num2);
									}
									array3 = memoryStream.ToArray();
								}
							}
							// A target name containing "firmware_" is shown as "Firmware" and
							// requires the Master runlevel. Every other entry keeps the caller's
							// display name and requires Slave.
							Boolean flag = text3.Contains("firmware_");
							ENetFileTransfer eNetFileTransfer = CreateFileTransfer(token, flag ? "Firmware" : displayName, text3, flag ? ENetRunlevel.Master : ENetRunlevel.Slave, retryOnError, array3, num);
							if (eNetFileTransfer != null) {
								if (flag) {
									// Firmware transfers are put at the front so they are enqueued
									// before the other files of the archive. If there are several
									// firmware entries, the one listed last in the descriptor ends
									// up first.
									transfers.Insert(0, eNetFileTransfer);
								} else {
									transfers.Add(eNetFileTransfer);
								}
							}
						}
					}
				}
			} catch (Exception) {
				return false;
			}
			return true;
		}
		
		/// <summary>Never releases the device on request.</summary>
		Boolean IDeviceAccessor.TryRelease(IRemoteENetDevice device) {
			// This object never gives up access on request. While it holds the device, every other
			// TryAcquireDevice call fails until ReleaseDevice runs.
			return false;
		}
		
		/// <summary>Ignores interruptions of the device access.</summary>
		void IDeviceAccessor.Interrupt(IRemoteENetDevice device) {
		}
		
		/// <summary>Interrupts any other object that currently accesses the device.</summary>
		private void InterruptDeviceAccessor() {
			lock (deviceAccessLock) {
				// When this object is the holder itself, there is nobody to interrupt.
				if (this != deviceAccessor) {
					IDeviceAccessor accessor = deviceAccessor;
					if (accessor == null) {
						return;
					}
					accessor.Interrupt(Device);
				}
			}
		}
		
		/// <summary>Tries to acquire the access to the device for the specified accessor.</summary>
		Boolean IInternalLiveENetDevice.TryAcquireDevice(IDeviceAccessor accessor, out IRemoteENetDevice acquiredDevice) {
			if (accessor == null) {
				throw new ArgumentNullException("accessor");
			}
			lock (deviceAccessLock) {
				// Acquiring again by the current holder always succeeds and returns the current
				// device.
				if (accessor == deviceAccessor) {
					acquiredDevice = Device;
					return true;
				}
				// Access is only handed over while a device is attached. Otherwise the previous
				// holder stays recorded and the call fails.
				if (deviceAccessor == null || deviceAccessor.TryRelease(Device)) {
					IRemoteENetDevice device = Device;
					if (device != null) {
						deviceAccessor = accessor;
						acquiredDevice = device;
						return true;
					}
				}
			}
			acquiredDevice = null;
			return false;
		}
		
		/// <summary>Releases the access to the device.</summary>
		void IInternalLiveENetDevice.ReleaseDevice(ref IRemoteENetDevice acquiredDevice) {
			if (acquiredDevice != null) {
				IRemoteENetDevice device = Device;
				// Passing a stale reference throws. If no device is attached any more, any
				// reference is accepted.
				if (device != null && acquiredDevice != device) {
					throw new ArgumentException("The specified reference to the remote ENet device does not match the current object reference.", "device");
				}
				IDeviceAccessor accessor;
				lock (deviceAccessLock) {
					// The caller's reference and the recorded holder are both cleared, whoever the
					// holder was.
					acquiredDevice = null;
					accessor = deviceAccessor;
					deviceAccessor = null;
				}
				// The event is raised outside the lock so handlers may acquire the device again.
				OnDeviceAccessReleased(accessor);
			}
		}
		
		/// <summary>Removes all pending file transfers with the specified file name.</summary>
		private void RemovePendingFileTransfers(String fileName) {
			List<ENetFileTransfer> list = new List<ENetFileTransfer>();
			while (pendingFileTransfers.Count > 0) {
				ENetFileTransfer eNetFileTransfer = pendingFileTransfers.Dequeue();
				// Transfers that are kept are enqueued again in their original order. Only the
				// removed ones are disposed.
				if (eNetFileTransfer.FileName != fileName) {
					list.Add(eNetFileTransfer);
				} else {
					(eNetFileTransfer as IDisposable)?.Dispose();
				}
			}
			for (Int32 i = 0; i < list.Count; i++) {
				pendingFileTransfers.Enqueue(list[i]);
			}
		}
		
		/// <summary>Handles a press of the notification button of the device.</summary>
		private void Device_NotificationButtonPressed(Object sender, EventArgs e) {
			base.OnNotificationButtonPressed();
		}
		
		/// <summary>Handles a change of the connection state of the device.</summary>
		private void Device_IsConnectedChanged(Object sender, ValueChangedEventArgs<Boolean> e) {
			// Endpoints are disconnected before handlers are told about the lost connection.
			if (!e.NewValue) {
				((ILiveInterface)this).DisconnectEndpoints();
			}
			OnIsConnectedChanged(e.NewValue);
			IsConnectedChanged?.Invoke(this, e);
		}
		
		/// <summary>Raises the <see cref="OnEvent" /> event.</summary>
		private void RaiseEvent(ManagedENetDeviceEvent deviceEvent) {
			OnEvent?.Invoke(this, new ValueEventArgs<ManagedENetDeviceEvent>(deviceEvent));
		}
		
		/// <summary>Raises the <see cref="DeviceAccessReleased" /> event.</summary>
		private void OnDeviceAccessReleased(IDeviceAccessor accessor) {
			DeviceAccessReleased?.Invoke(this, new DeviceAccessEventArgs(accessor));
		}
		
		/// <summary>Finishes the current file transfer if it is done and starts the next pending one.</summary>
		private void ProcessFileTransferQueue() {
			Boolean flag = false;
			Object obj = null;
			lock (fileTransferLock) {
				ENetFileTransfer eNetFileTransfer = currentFileTransfer;
				if (eNetFileTransfer != null) {
					ENetFileTransferState state = eNetFileTransfer.GetState();
					if (state == ENetFileTransferState.TransferError || state == ENetFileTransferState.TransferComplete) {
						// A failed transfer marked for retry is rebuilt with the same data,
						// runlevel and wait value and queued at the back.
						if (state == ENetFileTransferState.TransferError && eNetFileTransfer.RetryOnError) {
							ENetFileTransfer eNetFileTransfer2 = CreateFileTransfer(eNetFileTransfer.Token, eNetFileTransfer.DisplayName, eNetFileTransfer.FileName, eNetFileTransfer.RequiredRunlevel, false, eNetFileTransfer.GetData(), eNetFileTransfer.InitialWaitTime);
							if (eNetFileTransfer2 != null) {
								pendingFileTransfers.Enqueue(eNetFileTransfer2);
							}
						}
						(eNetFileTransfer as IDisposable)?.Dispose();
						// The handlers are detached so that late events of the finished transfer
						// cannot restart queue processing.
						eNetFileTransfer.ReadyToTransfer -= FileTransfer_ReadyToTransfer;
						eNetFileTransfer.StateChanged -= FileTransfer_StateChanged;
						eNetFileTransfer.StatisticsChanged -= FileTransfer_StatisticsChanged;
						currentFileTransfer = null;
						flag = true;
					}
				}
			}
			if (flag) {
				flag = false;
				// A null token signals that no transfer is running. It is raised outside the lock,
				// before the next transfer is reported.
				OnFileTransferChanged(new ValueEventArgs<Object>(null));
			}
			lock (fileTransferLock) {
				if (currentFileTransfer == null && pendingFileTransfers.Count > 0) {
					flag = true;
					currentFileTransfer = pendingFileTransfers.Dequeue();
					currentFileTransfer.ReadyToTransfer += FileTransfer_ReadyToTransfer;
					currentFileTransfer.StateChanged += FileTransfer_StateChanged;
					currentFileTransfer.StatisticsChanged += FileTransfer_StatisticsChanged;
					obj = currentFileTransfer.Token;
					// Other holders are interrupted before the transfer starts. Afterwards the
					// access is released, which clears the recorded holder.
					InterruptDeviceAccessor();
					currentFileTransfer.StartTransfer();
					IRemoteENetDevice device = Device;
					((IInternalLiveENetDevice)this).ReleaseDevice(ref device);
				}
			}
			if (flag) {
				OnFileTransferChanged(new ValueEventArgs<Object>(obj));
			}
		}
		
		/// <summary>Raises the <see cref="FileTransferChanged" /> event.</summary>
		private void OnFileTransferChanged(ValueEventArgs<Object> e) {
			FileTransferChanged?.Invoke(this, e);
		}
		
		/// <summary>Handles a change of the statistics of a file transfer.</summary>
		private void FileTransfer_StatisticsChanged(Object sender, EventArgs e) {
			ENetFileTransfer eNetFileTransfer = sender as ENetFileTransfer;
			if (eNetFileTransfer != null) {
				FileTransferStatisticsChanged?.Invoke(this, new ENetFileTransferStatisticsEventArgs(eNetFileTransfer.GetState(), eNetFileTransfer.Token, eNetFileTransfer.DisplayName, eNetFileTransfer.BytesTransferred, eNetFileTransfer.BytesTotal, eNetFileTransfer.TotalTransferTime));
			}
		}
		
		/// <summary>Handles a change of the state of a file transfer.</summary>
		private void FileTransfer_StateChanged(Object sender, ValueChangedEventArgs<ENetFileTransferState> e) {
			ENetFileTransfer eNetFileTransfer = sender as ENetFileTransfer;
			if (eNetFileTransfer != null) {
				ENetFileTransferState newValue = e.NewValue;
				// The message is stored before any event is raised, so handlers can already read
				// it.
				if (newValue == ENetFileTransferState.TransferError) {
					lastErrorMessage = eNetFileTransfer.GetLastErrorMessage();
				}
				switch (newValue) {
					case ENetFileTransferState.TransferComplete:
						infoLog.InfoFormat("File transfer succeed. Device={0}. FileName={1}", Device?.Name, eNetFileTransfer.DisplayName);
						break;
					case ENetFileTransferState.TransferError:
						errorLog.ErrorFormat("File transfer failed. Device={0}. FileName={1}", Device?.Name, eNetFileTransfer.DisplayName);
						break;
				}
				FileTransferStateChanged?.Invoke(this, new ENetFileTransferStateEventArgs(newValue, eNetFileTransfer.Token));
				// Only the final states advance the queue. A retry queued for a failed transfer is
				// started here.
				if (newValue == ENetFileTransferState.TransferComplete || newValue == ENetFileTransferState.TransferError) {
					ProcessFileTransferQueue();
				}
			}
		}
		
		/// <summary>Transfers the next block of a file transfer that is ready.</summary>
		private void FileTransfer_ReadyToTransfer(Object sender, EventArgs e) {
			ENetFileTransfer eNetFileTransfer = (ENetFileTransfer)sender;
			// Each block goes through the same steps: interrupt other holders, transfer the block,
			// then release access.
			InterruptDeviceAccessor();
			eNetFileTransfer.TransferNextBlock();
			IRemoteENetDevice device = Device;
			((IInternalLiveENetDevice)this).ReleaseDevice(ref device);
		}
		
		void IInternalLiveENetDevice.AddBusInterface(ILiveBusInterface busInterface, BusInterfaceContext context) {
			if (context == null) {
				throw new ArgumentNullException("IOD");
			}
			// A new list is passed that holds the existing interfaces plus the added one.
			base.SetBusInterfaces(new List<ILiveBusInterface>(BusInterfaces) { busInterface });
		}
		
		void IInternalLiveENetDevice.ResetBusInterfaces() {
			ResetBusInterfaces();
		}
	}
}
