using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Types;
using A;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// This interface is separate from IFunctionalInterface; it wraps a remote ENet device together
	/// with its configuration, connection state, file transfers and firmware handling. IsOnline and
	/// IsAvailable are separate states, so code must not treat one as the other.
	/// </summary>
	public interface IManagedENetInterface
	{
		#region ##### Properties #####

		/// <summary>
		/// Gets an object which represents the remote device.
		/// </summary>
		RemoteENetDevice Device { get; }

		/// <summary>
		/// Gets the ENet-specific DeviceType.
		/// </summary>
		ENetDeviceType ENetDeviceType { get; }

		/// <summary>
		/// Gets the device configuration.
		/// </summary>
		IDeviceConfiguration DeviceConfiguration { get; }

		/// <summary>
		/// Gets or sets a value indicating whether device notification is enabled.
		/// A device notification should occur whenever a device becomes online or offline after it has booted or after 
		/// the device has been discovered. Additionally, if this ManagedENetDevice supports it, the device 
		/// name can be set if it differs from the configured one.
		/// </summary>
		bool IsDeviceNotificationEnabled { get; set; }

		/// <summary>
		/// Gets the DeviceName.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets a value indicating whether the device is online.
		/// </summary>
		bool IsOnline { get; }

		/// <summary>
		/// Gets a value indicating whether this managed device is connected.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// Gets a value indicating whether the <see cref="RemoteENetDevice"/> is available for communication.
		/// Note that <see cref="IsOnline"/> only means that the device is reachable via RTP; this property has a higher level of abstraction.
		/// </summary>
		bool IsAvailable { get; }

		/// <summary>
		/// Gets the LiveDeviceType.
		/// </summary>
		LiveDeviceType DeviceType { get; }

		/// <summary>
		/// Gets the DevicesManager, this interface belongs to.
		/// </summary>
		IDevicesManager Owner { get; }

		/// <summary>
		/// Gets the bus interfaces.
		/// </summary>
		ReadOnlyCollection<LiveBusInterface> BusInterfaces { get; }

		#endregion

		#region ##### Events #####

		/// <summary>
		/// This event occurs when a device becomes online or offline.
		/// </summary>
		event EventHandler<ValueEventArgs<ManagedENetDeviceEvent>> OnEvent;

		/// <summary>
		/// This event occurs when the connection state of the remote device has changed.
		/// </summary>
		event EventHandler<ValueChangedEventArgs<bool>> IsConnectedChanged;

		/// <summary>
		/// Raised, whenever the FileTransfer object has been changed. Note that the value may be null, if no RemoteENetDevice object is set to this ManagedEnetDevice
		/// </summary>
		event EventHandler<ValueEventArgs<Object>> FileTransferChanged;

		/// <summary>
		/// Occurs, when the FileTransfer state has changed.
		/// </summary>
		event EventHandler<ENetFileTransferStateEventArgs> FileTransferStateChanged;

		/// <summary>
		/// Occurs, when statistics for the running FileTransfer were updated.
		/// </summary>
		event EventHandler<ENetFileTransferStatisticsEventArgs> FileTransferStatisticsChanged;

		/// <summary>
		/// Occurs, when the availability state of this device has changed
		/// </summary>
		event EventHandler IsAvailableChanged;

		/// <summary>
		/// Occurs, when the device name has been changed
		/// </summary>
		event EventHandler<ValueChangedEventArgs<string>> DeviceNameChanged;

		/// <summary>
		/// Occurs, whenever a device notification was triggered.
		/// </summary>
		event EventHandler DeviceNotificationOccurred;

		#endregion

		/// <summary>
		/// Determines whether the ManagedENetInterface represents the same RemoteENetDevice as the given one
		/// </summary>
		/// <param name="device">a RemoteENetDevice</param>
		/// <returns>...to which this ManagedENetInterface is connected to</returns>
		bool Represents(RemoteENetDevice device);

		/// <summary>
		/// Returns an identifier-string for this RemoteEnetDevice (Name, serial number or MAC address)
		/// </summary>
		string GetIdentifierString();

		#region ##### Methods: FileTransfers #####

		/// <summary>
		/// Enqueues a firmware file represented by a stream to be uploaded to the device 
		/// represented by this ManagedENetDevice (via filename PFILE_UPDATE)
		/// </summary>
		/// <param name="token">The token to allocate a FileTransfer object belonging to a transfer.</param>
		/// <param name="displayName">A human-readable name for the firmware.</param>
		/// <param name="retryOnError">Determines whether a running transfer should be cancelled/retried, if an error occurs</param>
		/// <param name="zipStream">the stream, containing the firmware to upload</param>
		/// <param name="cancelPendingSame"><c>True</c> to cancel pending transfers of same type, e.g. because status updates are obsolete.</param>
		/// <returns>Returns whether the firmware upload was enqueued. The return value is a bool.</returns>
		bool EnqueueFirmwareUpload(object token, string displayName, bool retryOnError, Stream zipStream, bool cancelPendingSame);

		/// <summary>
		/// Enqueues a file upload (via filename PFILE_UPLOAD); Warning: FIRMWARE cannot be updated via his method; for firmware upload please use EnqueueFirmwareUpload
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="displayName">A human-readable name for the file.</param>
		/// <param name="fileName">The file name, which is used on the device (case-sensitive!).</param>
		/// <param name="requiredRunlevel">The required runlevel of the device to upload the file.</param>
		/// <param name="retryOnError">Determines whether a running transfer should be cancelled/retried, if an error occurs</param>
		/// <param name="data">The data to upload.</param>
		/// <param name="cancelPendingSame"><c>True</c> to cancel pending transfers of same type, e.g. because status updates are obsolete.</param>
		void EnqueueFileUpload(object token, string displayName, string fileName, ENetRunlevel requiredRunlevel, bool retryOnError, byte[] data, bool cancelPendingSame);

		/// <summary>
		/// Cancels a running file transfer; Raises <see cref="FileTransferChanged"/>.
		/// </summary>
		void CancelFileTransfers();

		/// <summary>
		/// Gets a value indicating whether a file transfer is running and is 
		/// neither finished or canceled.
		/// </summary>
		bool IsFileTransferRunning();

		/// <summary>
		/// Gets the <see cref="ENetFileTransferStatisticsEventArgs"/> from the last running file transfer.
		/// </summary>
		/// <returns>The <see cref="ENetFileTransferStatisticsEventArgs"/> of the last file transfer.</returns>
		ENetFileTransferStatisticsEventArgs GetLastFileTransferStatisticsEventArgs();

		/// <summary>
		/// Gets the last error from the transfer, e.g. due to a cancellation
		/// </summary>
		/// <returns></returns>
		string GetLastFileTransferErrorMessage();

		#endregion

		/// <summary>
		/// Resets the device represented by this ManagedDeviceInterface, if connected
		/// </summary>
		/// <returns></returns>
		bool ResetDevice();

		/// <summary>
		/// Returns whether the runlevel request was accepted. File uploads name a required
		/// runlevel, so switching the runlevel may be needed before a transfer can run.
		/// </summary>
		bool SetRunlevel(ENetRunlevel runlevel);

		#region ##### Firmware updates #####

		/// <summary>
		/// Callers should check this before enqueueing uploads or starting a firmware update, since
		/// not every device type accepts file transfers.
		/// </summary>
		bool SupportsFileUpload();

		/// <summary>
		/// The out values are only meaningful when the method returns true; isCriticalUpdate marks
		/// an update that should not be deferred.
		/// </summary>
		bool IsFirmwareUpdateAvailable(out Boolean isCriticalUpdate, out VersionNo newerVersion);

		/// <summary>
		/// The token is used to allocate the FileTransfer object, as in the enqueue methods.
		/// ignorePreviousVersion allows an update regardless of the installed version, and
		/// retryOnError means a failed transfer is cancelled or retried.
		/// </summary>
		bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion);

		#endregion

		#region ##### Find bus interfaces #####

		/// <summary>
		/// Finds the only interface with the given type on this device.
		/// </summary>
		/// <param name="interfaceType">The type of the BusInterface.</param>
		/// <returns>The only of that type or null if no interface was found (it is common to invoke UpdateBusStatus).</returns>
		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Interface")]
		LiveBusInterface FindSoleInterface(BusInterfaceType interfaceType);

		#endregion

		/// <summary>
		/// Assigns a SystemDevice to this ManagedDeviceInterface, i.e. updates the DeviceName of the RemoteEnetDevice represented by this
		/// ManagedDeviceInterface th enew one.
		/// </summary>
		/// <param name="systemDevice"></param>
		void AssignSystemDevice(ISystemDevice systemDevice);

		/// <summary>
		/// Remove a system device.
		/// </summary>
		void RemoveSystemDevice();
	}

	/// <summary>
	/// The value carried by OnEvent; there is exactly one event per transition between online and
	/// offline.
	/// </summary>
	public enum ManagedENetDeviceEvent
	{
		/// <summary>
		/// The device became reachable after booting or after being discovered.
		/// </summary>
		Online,
		/// <summary>
		/// The device stopped being reachable.
		/// </summary>
		Offline
	}
}
