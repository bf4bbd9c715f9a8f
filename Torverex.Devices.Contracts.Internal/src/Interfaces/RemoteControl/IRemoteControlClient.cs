using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;

/// <summary>
/// Provides a binding between a remotely controlled instance identifier and local instance functionality.
/// </summary>
public interface IRemoteControlClient
{
    /// <summary>
    /// Occurs when login failed.
    /// </summary>
    event EventHandler LoginFailed;

    /// <summary>
    /// Occurs when login succeeded.
    /// </summary>
    event EventHandler LoginSucceeded;

    /// <summary>
    /// Occurs when used license model shell release super user.
    /// </summary>
    event EventHandler ShareLicenseChanged;

    /// <summary>
    /// Gets the remote control identifier.
    /// </summary>
    Guid? Identifier { get; }

    /// <summary>
    /// Gets value indicating whether this remote control client is currently sharing
    /// a license model shell.
    /// </summary>
    bool IsCurrentlySharingLicense { get; }

    /// <summary>
    /// Gets a value indicating whether the current <see cref="ILiveDevice"/> is able to give responsibility over itself to this instance.
    /// </summary>
    /// <param name="liveDevice">A live device to check.</param>
    /// <returns>
    /// True if the <see cref="ILiveDevice"/> is able to give responsibility over itself to this instance, false otherwise.
    /// </returns>
    bool IsResponsibleFor(ILiveDevice liveDevice);

    /// <summary>
    /// Requests a license model shell.
    /// </summary>
    void SendShareLicenseRequest();

    /// <summary>
    /// Releases a license model shell.
    /// </summary>
    void SendShareLicenseRelease();

    /// <summary>
    /// Reboots the controller.
    /// </summary>
    void SendRestartCommand();

    /// <summary>
    /// Triggers a firmware update procedure on all acceptable devices based on loaded stage that are found in managed device list.
    /// </summary>
    void SendTriggerUpdateCommand();

    /// <summary>
    /// Resets the controller settings to their defaults.
    /// </summary>
    void SendResetToDefaultsCommand();

    /// <summary>
    /// Mutes device outputs, i.e. dmx, contact, video and audio outputs.
    /// </summary>
    /// <param name="doMute">A value to mute or unmute the device.</param>
    void SendMuteCommand(bool doMute);

    /// <summary>
    /// Unloads the show.
    /// </summary>
    void SendUnloadShowCommand();

    /// <summary>
    /// Sets a password for the remote device. This method will give the client the result in the corresponding
    /// events after the process has been finished.
    /// </summary>
    /// <param name="password">
    /// The password.
    /// </param>
    void SetPassword(string password);

    /// <summary>
    /// Cancles the set password process.
    /// </summary>
    void CancelSetPassword();

    /// <summary>
    /// Suggests a password to the client.
    /// This method has to be called before the suggestion can be saved.
    /// </summary>
    void SuggestPassword(string password);

    /// <inheritdoc />
    string ToString();
}
