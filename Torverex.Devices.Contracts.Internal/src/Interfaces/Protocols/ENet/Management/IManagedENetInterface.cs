using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

/// <summary>
/// Represents an interface that can interact with devices using ENet protocol.
/// </summary>
public interface IManagedENetInterface : ILiveInterface
{
    /// <summary>
    /// Gets the <see cref="IRemoteENetDevice"/>.
    /// </summary>
    IRemoteENetDevice Device { get; }

    /// <summary>
    /// Gets the <see cref="ENetDeviceType"/>.
    /// </summary>
    ENetDeviceType ENetDeviceType { get; }

    /// <summary>
    /// Occurs when an event of the device was received.
    /// The argument contains the device and the taken event.
    /// </summary>
    event EventHandler<ValueEventArgs<ManagedENetDeviceEvent>> OnEvent;

    /// <summary>
    /// Occurs when state of the device has changed.
    /// The argument contains a new state value.
    /// </summary>
    event EventHandler<ValueChangedEventArgs<bool>> IsConnectedChanged;

    /// <summary>
    /// Occurs when the file transfer has changed.
    /// The argument contains the new file transfer or null if there is none.
    /// </summary>
    event EventHandler<ValueEventArgs<object>> FileTransferChanged;

    /// <summary>
    /// Occurs when the file transfer state has changed.
    /// The argument contains a file transfer state value representing the actual state of the running file transfer.
    /// </summary>
    event EventHandler<ENetFileTransferStateEventArgs> FileTransferStateChanged;

    /// <summary>
    /// Occurs when the file transfer statistics have changed.
    /// The argument contains a file transfer statistics value representing the actual statistics of the running file transfer.
    /// </summary>
    event EventHandler<ENetFileTransferStatisticsEventArgs> FileTransferStatisticsChanged;

    /// <summary>
    /// Gets value that defines if the device is currently connected.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Gets value that defines if the device provides a web interface.
    /// </summary>
    bool HasWebInterface { get; }

    /// <summary>
    /// Checks whether the supplied device object represents this device.
    /// </summary>
    /// <param name="device">The device object to check for a presentation by this driver interface implementation.</param>
    /// <returns>
    /// True, if the supplied device object fits to this device.
    /// False, otherwise.
    /// </returns>
    bool Represents(IRemoteENetDevice device);

    /// <summary>
    /// Uploads a firmware package with the specified token. Default hash algorithm is SHA1.
    /// </summary>
    /// <param name="token">The token to use for this file transfer (needs to be unique).</param>
    /// <param name="displayName">The display name to use for this file transfer.</param>
    /// <param name="retryOnError">States if in case of an error the file transfer should be retried automatically.</param>
    /// <param name="fileStream">The inputstram containing the firmware to install on the device.</param>
    /// <param name="cancelPendingSame">The cancel pending same.</param>
    /// <returns>
    /// True in case the upload was enqueued, false otherwise.
    /// </returns>
    bool EnqueueFirmwareUpload(object token, string displayName, bool retryOnError, Stream fileStream, bool cancelPendingSame);

    /// <summary>
    /// Uploads a file with the specified token. Default hash algorithm is SHA1.
    /// </summary>
    /// <param name="token">The token to use for this file transfer (needs to be unique).</param>
    /// <param name="displayName">The display name to use for this file transfer.</param>
    /// <param name="fileName">The file name to be used for the transfer.</param>
    /// <param name="requiredRunlevel">The required runlevel for this file path.</param>
    /// <param name="retryOnError">States if in case of an error the file transfer should be retried automatically.</param>
    /// <param name="data">The file to be uploaded.</param>
    /// <param name="cancelPendingSame">The cancel pending same.</param>
    void EnqueueFileUpload(object token, string displayName, string fileName, ENetRunlevel requiredRunlevel, bool retryOnError, byte[] data, bool cancelPendingSame);

    /// <summary>
    /// Cancels a running file transfer. If no transfer is running, the method returns without doing anything.
    /// </summary>
    void CancelFileTransfers();

    /// <summary>
    /// Checks whether a running or pending upload exists that has the same token as the supplied one.
    /// </summary>
    /// <returns>True if a transfer with the supplied token exists, false otherwise.</returns>
    bool IsFileTransferRunning();

    /// <summary>
    /// Gets the last <see cref="ENetFileTransferStatisticsEventArgs"/>.
    /// </summary>
    ENetFileTransferStatisticsEventArgs GetLastFileTransferStatisticsEventArgs();

    /// <summary>
    /// Gets the last error message of a <see cref="ENetFileTransfer"/>.
    /// </summary>
    string GetLastFileTransferErrorMessage();

    /// <summary>
    /// Resets the device and it's configuration data to factory defaults.
    /// </summary>
    /// <returns>
    /// True in case of success, false otherwise.
    /// </returns>
    bool ResetDevice();

    /// <summary>
    /// Instructs the device to change its runlevel to the one supplied. Current runlevel of the device can be
    /// retrieved via the device object.
    /// </summary>
    /// <returns>True in case of success, false otherwise</returns>
    bool SetRunlevel(ENetRunlevel runlevel);

    /// <summary>
    /// Returns whether firmware upload is available.
    /// </summary>
    bool SupportsFileUpload();

    /// <summary>
    /// Updates the firmware of the device if allowed.
    /// </summary>
    /// <param name="token">Specifies a token to use in file transfer process (needs to be unique).</param>
    /// <param name="retryOnError">States whether the file transfer should be retried on error.</param>
    bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion);

    /// <summary>
    /// Gets a value indicating whether a firmware update is available and if update is critical or not.
    /// </summary>
    /// <param name="isCriticalUpdate">Indicates whether update is critical or not.</param>
    /// <param name="newerVersion">Indicates version to update.</param>
    /// <remarks>
    /// A critical update means that firmware requires updating, and that the device remains unusable
    /// until both firmware and configuration have been updated and transferred.
    /// NOTE: will return false if device is not fully discovered and configured.
    /// </remarks>
    /// <returns>True if new firmware is available, false otherwise.</returns>
    bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out IVersionNo newerVersion);
}
