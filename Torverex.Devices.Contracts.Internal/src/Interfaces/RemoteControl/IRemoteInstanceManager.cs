using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;

/// <summary>
/// Manages remote control clients.
/// </summary>
public interface IRemoteInstanceManager
{
    /// <summary>
    /// Occurs when login failed.
    /// </summary>
    event EventHandler<ValueEventArgs<IRemoteControlClient>> LoginFailed;

    /// <summary>
    /// Occurs when login succeeded.
    /// </summary>
    event EventHandler<ValueEventArgs<IRemoteControlClient>> LoginSucceeded;

    /// <summary>
    /// Occurs when used license model shall gets shared.
    /// </summary>
    event EventHandler<ValueEventArgs<IRemoteControlClient>> ShareLicenseChanged;

    /// <summary>
    /// Gets the <see cref="IRemoteControlClient"/> that represents the
    /// <see cref="ILiveDevice"/> with the supplied remote identifier, if it exists.
    /// </summary>
    /// <param name="remoteInstance">the live device to check.</param>
    IRemoteControlClient GetRemoteControl(ILiveDevice remoteInstance);
}
