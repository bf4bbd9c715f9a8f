/*
 * Runs a password-authenticated command channel from this host to one remote Sympholight peer over
 * ENet2, and shares the host's license with that peer. Each public Send or Set call stores a
 * pending message in a field and asks the peer for a challenge. When a subchallenge arrives,
 * UpdateSubchallenge hashes it with both identifiers and the password hash. It stamps and sends
 * every pending message. The Handle methods process the peer's results: success clears the
 * matching pending field, an expired challenge asks again, and a denial triggers the password
 * fallback or LoginFailed.
 */
namespace Torverex.Devices.Interfaces.RemoteControl;

using Autofac;

using Torverex.Base;
using Torverex.Base.Devices;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;

using log4net;

using System;
using System.Security.Cryptography;

/// <summary>
/// Holds at most one pending message of each kind. A message stays pending until the peer
/// acknowledges it, so every new subchallenge resends everything still outstanding.
/// </summary>
public sealed class RemoteControlClient : IRemoteControlClient, ISharedLicensingSource
{
    /// <summary>
    /// One SHA-256 instance is shared by all clients. Every use locks on it, because ComputeHash
    /// and the later read of Hash must not interleave with another thread.
    /// </summary>
    private static readonly HashAlgorithm Algorithm = new SHA256Managed();

    private readonly Guid hostIdentifier;
    private readonly ILog log = LogManager.GetLogger(typeof(RemoteControlClient));
    /// <summary>
    /// Uses the same logger type as log; it is kept as a separate field only for progress messages.
    /// </summary>
    private readonly ILog logProgress = LogManager.GetLogger(typeof(RemoteControlClient));
    private readonly ISharedLicensingService licenseHandling = IoC.Get<ISharedLicensingService>();
    private readonly IProtectionService licenseService = IoC.Get<IProtectionService>();
    private readonly IUserAuthorization authorization;

    /// <summary>
    /// The latest challenge value from the peer. It stays Guid.Empty until UpdateSubchallenge is
    /// first called, and is the first 16 bytes of every access token and license hash.
    /// </summary>
    private Guid subchallenge;
    /// <summary>
    /// Password hash from the authorization service, appended after the three GUIDs in every hashed
    /// buffer; its length decides the buffer sizes.
    /// </summary>
    private byte[] password;
    /// <summary>
    /// Pending messages: each is non-null from its Send or Set call until a matching Ok result (or,
    /// for the license messages, Occupied or Expired) sets it back to null.
    /// </summary>
    private ENetSympholightRestartCommand restartCommand;
    private ENetSympholightTriggerUpdateCommand triggerUpdateCommand;
    private ENetSympholightResetToDefaultsCommand resetToDefaultsCommand;
    private ENetSympholightMuteCommand muteCommand;
    private ENetSympholightUnloadShowCommand unloadShowCommand;
    private ENetSympholightSetConfiguration setConfigurationCommand;
    private ENetSympholightSetName setNameCommand;
    private ENetSympholightSetNetwork setNetworkCommand;
    private ENetSympholightShareLicenseRequest shareLicenseRequest;
    private ENetSympholightShareLicenseRefresh shareLicenseRefresh;
    private ENetSympholightShareLicenseRelease shareLicenseRelease;
    /// <summary>
    /// One-shot fallback password, tried automatically on the next denial and then discarded.
    /// </summary>
    private string? suggestedPassword;
    /// <summary>
    /// Set when a denial is seen, so that the next accepted result raises LoginSucceeded exactly
    /// once and then clears it.
    /// </summary>
    private bool connected;

    /// <summary>
    /// Resets the shared hash instance before first use.
    /// </summary>
    static RemoteControlClient()
    {
        Algorithm.Initialize();
    }

    /// <summary>
    /// Starts with the hash of the empty string, so commands sent before SetPassword authenticate
    /// with an empty password.
    /// </summary>
    internal RemoteControlClient(Guid host, ILiveENet2InterfaceSympholight peer, IUserAuthorization authorization)
    {
        this.hostIdentifier = host;
        this.Peer = peer;
        this.authorization = authorization;
        this.password = authorization.GetPasswordHash(string.Empty);
    }

    public event EventHandler? LoginFailed;
    public event EventHandler? LoginSucceeded;
    public event EventHandler? ShareLicenseChanged;
    internal event EventHandler? ConfigurationUpdated;
    internal event EventHandler? NameUpdated;
    internal event EventHandler? NetworkUpdated;

    public string? Name => this.Peer?.Name;
    
    public Guid? Identifier => this.Peer?.Identifier;

    internal ILiveENet2InterfaceSympholight? Peer { get; }

    /// <summary>
    /// Compares by reference, so only the exact peer object handed to the constructor matches.
    /// </summary>
    public bool IsResponsibleFor(ILiveDevice? liveDevice) => ReferenceEquals(liveDevice, this.Peer);

    /// <summary>
    /// Refuses to share when this host runs a Free license, or when another client already holds
    /// the shared license; re-requesting from the current holder is allowed.
    /// </summary>
    public void SendShareLicenseRequest()
    {
        if (this.licenseService.LicenseLevel is LicenseLevel.Free)
        {
            this.log.Error("Share license request ignored because the Sympholight host is a free instance of Sympholight.");
            return;
        }

        var currentClient = this.licenseHandling.GetCurrentSharingSource();
        if (currentClient is not null && currentClient != this)
        {
            this.log.Error("Share license request ignored because the license is currently shared with " + currentClient.Name);
            return;
        }

        // The request carries this host's current level and DMX credits. SendAuthorizedCommand
        // overwrites the level again at send time before hashing it.
        this.shareLicenseRequest = ENet2MessageCreator.CreateENet2ShareLicenseRequest(this.hostIdentifier, this.Peer!.Identifier, (int)this.licenseService.LicenseLevel, this.licenseService.DmxCredits, 0);
        this.SendCommand();
    }

    /// <summary>
    /// Queues a refresh of an existing share; the reply is handled by
    /// HandleShareLicenseRefreshResponse.
    /// </summary>
    public void RefreshSharedLicense()
    {
        this.shareLicenseRefresh = ENet2MessageCreator.CreateENet2ShareLicenseRefresh(this.hostIdentifier, this.Peer!.Identifier, (int)this.licenseService.LicenseLevel, this.licenseService.DmxCredits, 0);
        this.SendCommand();
    }

    /// <summary>
    /// Only raises ShareLicenseChanged; no message is sent to the peer.
    /// </summary>
    public void NotifyShareLicenseReleased() => this.ShareLicenseChanged?.Invoke(this, EventArgs.Empty);

    public bool IsCurrentlySharingLicense => this.licenseHandling.GetCurrentSharingSource() == this;

    /// <summary>
    /// The share is released locally before the peer is told, so IsCurrentlySharingLicense is
    /// already false while the release message is still pending.
    /// </summary>
    public void SendShareLicenseRelease()
    {
        this.licenseHandling.ReleaseShareLicense(this);
        this.logProgress.Info("Released shared license of " + this.Name + ".");

        this.shareLicenseRelease = ENet2MessageCreator.CreateENet2ShareLicenseRelease(this.hostIdentifier, this.Peer!.Identifier);
        this.SendCommand();
    }

    public void SendRestartCommand()
    {
        this.restartCommand = ENet2MessageCreator.CreateENetSympholightRestartCommand(this.hostIdentifier, this.Peer!.Identifier);
        this.SendCommand();
    }

    public void SendTriggerUpdateCommand()
    {
        this.triggerUpdateCommand = ENet2MessageCreator.CreateENetSympholightTriggerUpdateCommand(this.hostIdentifier, this.Peer!.Identifier);
        this.SendCommand();
    }

    public void SendResetToDefaultsCommand()
    {
        this.resetToDefaultsCommand = ENet2MessageCreator.CreateENetSympholightResetToDefaultsCommand(this.hostIdentifier, this.Peer!.Identifier);
        this.SendCommand();
    }

    public void SendMuteCommand(bool doMute)
    {
        this.muteCommand = ENet2MessageCreator.CreateENetSympholightMuteCommand(this.hostIdentifier, this.Peer!.Identifier, doMute);
        this.SendCommand();
    }

    public void SendUnloadShowCommand()
    {
        this.unloadShowCommand = ENet2MessageCreator.CreateENetSympholightUnloadShowCommand(this.hostIdentifier, this.Peer!.Identifier);
        this.SendCommand();
    }

    /// <summary>
    /// A null password is treated as empty. The new hash is used at once with the current
    /// subchallenge to resend every pending message, without requesting a new challenge.
    /// </summary>
    public void SetPassword(string? password)
    {
        this.password = this.authorization.GetPasswordHash(password ?? string.Empty);
        this.SendAuthorizedCommand();
    }

    /// <summary>
    /// Sends nothing; it only raises NetworkUpdated so listeners waiting on a network change can
    /// stop waiting.
    /// </summary>
    public void CancelSetPassword() => this.NetworkUpdated?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Stored until the peer next answers Denied; see NotifyUnauthorized.
    /// </summary>
    public void SuggestPassword(string password) => this.suggestedPassword = password;

    /// <summary>
    /// Throws if Peer is null, because of the null-forgiving access.
    /// </summary>
    public override string? ToString() => this.Peer!.Name;

    /// <summary>
    /// Splits the dirty properties into up to three messages: general settings, name, and network.
    /// Each message is only built when one of its properties changed, and it then carries every
    /// value of its group, not just the dirty ones. Each group requests its own challenge.
    /// </summary>
    internal void SetConfiguration(DeviceConfiguration configuration, IDateTimeProvider provider)
    {
        if (configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.EngineFpsProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.AutoRestoreShowProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.AutomaticNodeReplacementModeProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.MaximumLogFileAgeProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.TimezoneProperty))
        {
            var command = ENet2MessageCreator.CreateENetSympholightSetConfiguration(this.hostIdentifier, this.Peer!.Identifier);
            command.EngineFps = configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.EngineFpsProperty);
            // Boolean settings travel as bytes: true becomes 1 and false becomes 0.
            command.AutoRestoreShow = configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.AutoRestoreShowProperty) ? (byte)1 : (byte)0;
            command.AutomaticNodeReplacementMode = configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.AutomaticNodeReplacementModeProperty) ? (byte)1 : (byte)0;
            command.MaximumLogFileAge = configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.MaximumLogFileAgeProperty);
            // The timezone is sent as its position in the provider's timezone list, so host and
            // peer must list timezones in the same order.
            command.TimezoneIndex = provider.Timezones.IndexOf(configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.TimezoneProperty));
            this.setConfigurationCommand = command;
            this.SendCommand();
        }

        // A name change travels in its own message, so renaming does not resend configuration or
        // network settings.
        if (configuration.IsPropertyDirty(configuration.NameProperty))
        {
            var command = ENet2MessageCreator.CreateENetSympholightSetName(this.hostIdentifier, this.Peer!.Identifier);
            command.DeviceName = configuration.GetPropertyValue(configuration.NameProperty);
            this.setNameCommand = command;
            this.SendCommand();
        }

        // Changing any of the eight port settings sends both ports' full settings together.
        if (configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.NetworkPort1ConfigurationProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.NetworkPort1IpAddressProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.NetworkPort1SubnetMaskProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.NetworkPort1GatewayProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.NetworkPort2ConfigurationProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.NetworkPort2IpAddressProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.NetworkPort2SubnetMaskProperty) ||
            configuration.IsPropertyDirty(ENet2DeviceConfigurationSympholight.NetworkPort2GatewayProperty))
        {
            var command = ENet2MessageCreator.CreateENetSympholightSetNetwork(this.hostIdentifier, this.Peer!.Identifier);

            command.NetworkPort1Configuration = configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.NetworkPort1ConfigurationProperty);
            command.NetworkPort1IpAddress = new ENet.Protocol.IpAddress(configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.NetworkPort1IpAddressProperty));
            command.NetworkPort1SubnetMask = new ENet.Protocol.IpAddress(configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.NetworkPort1SubnetMaskProperty));
            command.NetworkPort1Gateway = new ENet.Protocol.IpAddress(configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.NetworkPort1GatewayProperty));

            command.NetworkPort2Configuration = configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.NetworkPort2ConfigurationProperty);
            command.NetworkPort2IpAddress = new ENet.Protocol.IpAddress(configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.NetworkPort2IpAddressProperty));
            command.NetworkPort2SubnetMask = new ENet.Protocol.IpAddress(configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.NetworkPort2SubnetMaskProperty));
            command.NetworkPort2Gateway = new ENet.Protocol.IpAddress(configuration.GetPropertyValue(ENet2DeviceConfigurationSympholight.NetworkPort2GatewayProperty));
            
            this.setNetworkCommand = command;
            this.SendCommand();
        }
    }

    /// <summary>
    /// Entry point for the peer's challenge reply. Storing the value before sending matters,
    /// because SendAuthorizedCommand and ValidateHash both hash this field.
    /// </summary>
    internal void UpdateSubchallenge(Guid newSubchallenge)
    {
        this.subchallenge = newSubchallenge;
        this.SendAuthorizedCommand();
    }
    
    /// <summary>
    /// Dispatches a command result. Ok clears the pending message named by messageType, so it is
    /// not resent on the next subchallenge. The three Set messages also raise their Updated event.
    /// ChallengeExpired requests a new challenge, which resends every pending message. Denied
    /// starts the password fallback. Any other result is ignored.
    /// </summary>
    internal void HandleIncomingResult(MessageLayer2Sympholight messageType, ENetSympholightCommandResult result)
    {
        switch (result)
        {
            case ENetSympholightCommandResult.Ok:
                // Any accepted command counts as a successful login after an earlier denial.
                this.NotifyConnectionSucceeded();
                switch (messageType)
                {
                    case MessageLayer2Sympholight.RestartCommand:
                        this.log.Info("Restart command of " + this.Name + " was successful.");
                        this.restartCommand = null;
                        break;
                    case MessageLayer2Sympholight.TriggerUpdateCommand:
                        this.log.Info("Update command of " + this.Name + " was successful.");
                        this.triggerUpdateCommand = null;
                        break;
                    case MessageLayer2Sympholight.ResetToDefaultsCommand:
                        this.log.Info("Reset to Defaults command of " + this.Name + " was successful.");
                        this.resetToDefaultsCommand = null;
                        break;
                    case MessageLayer2Sympholight.MuteCommand:
                        // If Ok arrives after the mute command was already cleared, the log says
                        // "unknown state". DoMute 0 is logged as resuming and any other value as
                        // pausing.
                        var statement = "unknown state";
                        if (this.muteCommand is not null)
                        {
                            statement = this.muteCommand.DoMute == 0 ? "resuming operation" : "pausing execution";
                        }
                        this.log.Info("Mute command of " + this.Name + " was successful resulting in " + statement + ".");
                        this.muteCommand = null;
                        break;
                    case MessageLayer2Sympholight.UnloadShowCommand:
                        this.log.Info("Unload Show command of " + this.Name + " was successful.");
                        this.unloadShowCommand = null;
                        break;
                    case MessageLayer2Sympholight.SetConfiguration:
                        this.setConfigurationCommand = null;
                        this.ConfigurationUpdated?.Invoke(this, EventArgs.Empty);
                        break;
                    case MessageLayer2Sympholight.SetName:
                        this.setNameCommand = null;
                        this.NameUpdated?.Invoke(this, EventArgs.Empty);
                        break;
                    case MessageLayer2Sympholight.SetNetwork:
                        this.setNetworkCommand = null;
                        this.NetworkUpdated?.Invoke(this, EventArgs.Empty);
                        break;
                }
                break;
            case ENetSympholightCommandResult.ChallengeExpired:
                this.SendCommand();
                break;
            case ENetSympholightCommandResult.Denied:
                this.NotifyUnauthorized();
                break;
        }
    }

    /// <summary>
    /// Handles the reply to a share request. Occupied means the peer already uses a shared license,
    /// and it clears the pending request and release. Ok is only acted on when the peer's hash
    /// proves it used the same subchallenge and password.
    /// </summary>
    internal void HandleShareLicenseResponse(ENetSympholightShareLicenseResponse response)
    {
        switch (response.Result)
        {
            case ENetSympholightCommandResult.ChallengeExpired:
                this.SendCommand();
                break;
            case ENetSympholightCommandResult.Denied:
                this.NotifyUnauthorized();
                break;
            case ENetSympholightCommandResult.Occupied:
                this.NotifyConnectionSucceeded();
                this.shareLicenseRequest = null;
                this.shareLicenseRelease = null;
                this.log.Error("License shared failed, because " + this.Peer?.Name + "already uses a shared license.");
                break;
            case ENetSympholightCommandResult.Ok:
                this.NotifyConnectionSucceeded();
                // If the hash does not match, nothing is cleared, so the request stays pending and
                // is resent on the next subchallenge.
                if (this.ValidateHash(response.LicenseLevel, response.HashValue1, response.HashValue2, response.HashValue3, response.HashValue4))
                {
                    var licenseLevel = (LicenseLevel)response.LicenseLevel;
                    // A level number that is not a defined LicenseLevel, or is Free, is not taken
                    // over; ShareLicenseChanged is still raised below.
                    if (Enum.IsDefined(typeof(LicenseLevel), licenseLevel) && licenseLevel != LicenseLevel.Free)
                    {
                        int dmxCredits = 0;
                        // Only the WithCredits response type carries DMX credits; the plain
                        // response shares with 0 credits.
                        if (response is ENetSympholightShareLicenseResponseWithCredits withCredits)
                        {
                            dmxCredits = withCredits.DmxCredits;
                        }
                        // The result only decides whether the success line is logged; a refused
                        // share is not logged.
                        if (this.licenseHandling.TryShareLicense(this, licenseLevel, dmxCredits, false))
                        {
                            this.log.Info("Now sharing ENet license with Sympholight host " + this.Peer?.Name + ".");
                        }
                    }
                    this.ShareLicenseChanged?.Invoke(this, EventArgs.Empty);
                    this.shareLicenseRequest = null;
                    this.shareLicenseRelease = null;
                }
                break;
        }
    }

    /// <summary>
    /// Mirrors HandleShareLicenseResponse for refreshes. Occupied and Expired drop the pending
    /// refresh without changing the local share, and Ok re-applies the level with the refresh flag
    /// set to true.
    /// </summary>
    internal void HandleShareLicenseRefreshResponse(ENetSympholightShareLicenseRefreshResponse response)
    {
        switch (response.Result)
        {
            case ENetSympholightCommandResult.ChallengeExpired:
                this.SendCommand();
                break;
            case ENetSympholightCommandResult.Denied:
                this.NotifyUnauthorized();
                break;
            case ENetSympholightCommandResult.Occupied:
                this.shareLicenseRefresh = null;
                break;
            case ENetSympholightCommandResult.Expired:
                this.log.Info("License shared with " + this.Peer?.Name + " was lost because the connection timed out.");
                this.shareLicenseRefresh = null;
                break;
            case ENetSympholightCommandResult.Ok:
                this.NotifyConnectionSucceeded();
                if (this.ValidateHash(response.LicenseLevel, response.HashValue1, response.HashValue2, response.HashValue3, response.HashValue4))
                {
                    var licenseLevel = (LicenseLevel)response.LicenseLevel;
                    if (Enum.IsDefined(typeof(LicenseLevel), licenseLevel) && licenseLevel != LicenseLevel.Free)
                    {
                        int dmxCredits = 0;
                        if (response is ENetSympholightShareLicenseRefreshResponseWithCredits withCredits)
                        {
                            dmxCredits = withCredits.DmxCredits;
                        }
                        // The outcome is discarded; the pending refresh is cleared below either
                        // way once the hash is valid.
                        _ = this.licenseHandling.TryShareLicense(this, licenseLevel, dmxCredits, true);
                    }
                    this.shareLicenseRefresh = null;
                }
                break;
        }
    }

    /// <summary>
    /// Marks the client as having seen a denial. If a suggested password is waiting, it is cleared
    /// first and then applied through SetPassword. Clearing it first means a second denial with
    /// that password raises LoginFailed instead of retrying forever.
    /// </summary>
    private void NotifyUnauthorized()
    {
        this.connected = true;
        if (this.suggestedPassword is not null)
        {
            string newPassword = this.suggestedPassword;
            this.suggestedPassword = null;
            this.SetPassword(newPassword);
        }
        else
        {
            this.LoginFailed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Raises LoginSucceeded only on the first success after a denial; later successes do nothing.
    /// </summary>
    private void NotifyConnectionSucceeded()
    {
        if (this.connected)
        {
            this.connected = false;
            this.LoginSucceeded?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Builds the shared buffer: subchallenge at offset 0, host id at 16, peer id at 32 and
    /// password hash from 48. It hashes the buffer once with SHA-256 and splits the 32-byte digest
    /// into four 64-bit tokens in machine byte order. Those tokens go on every pending command
    /// message. License request and refresh instead get their own hash over the same buffer plus
    /// the level.
    /// </summary>
    private void SendAuthorizedCommand()
    {
        // With a 32-byte password hash the buffer is 48 + 32 = 80 bytes.
        var sharedChallengeResponse = new byte[48 + this.password.Length];
        Buffer.BlockCopy(this.subchallenge.ToByteArray(), 0, sharedChallengeResponse, 0, 16);
        Buffer.BlockCopy(this.hostIdentifier.ToByteArray(), 0, sharedChallengeResponse, 16, 16);
        Buffer.BlockCopy(this.Peer!.Identifier.ToByteArray(), 0, sharedChallengeResponse, 32, 16);
        Buffer.BlockCopy(this.password, 0, sharedChallengeResponse, 48, this.password.Length);

        long accessToken1, accessToken2, accessToken3, accessToken4;
        lock (Algorithm)
        {
            Algorithm.ComputeHash(sharedChallengeResponse);
            var hash = Algorithm.Hash!;
            // On an unexpected digest length the method returns before sending anything at all.
            if (hash.Length != 32)
            {
                return;
            }
            accessToken1 = BitConverter.ToInt64(hash, 0);
            accessToken2 = BitConverter.ToInt64(hash, 8);
            accessToken3 = BitConverter.ToInt64(hash, 16);
            accessToken4 = BitConverter.ToInt64(hash, 24);
        }

        // The remaining blocks send every non-null pending command in this fixed order; a message
        // is skipped when the peer's device is not an IRemoteENet2Device.
        if (this.restartCommand is not null)
        {
            this.restartCommand.AccessToken1 = accessToken1;
            this.restartCommand.AccessToken2 = accessToken2;
            this.restartCommand.AccessToken3 = accessToken3;
            this.restartCommand.AccessToken4 = accessToken4;
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.restartCommand);
            }
        }

        if (this.triggerUpdateCommand is not null)
        {
            this.triggerUpdateCommand.AccessToken1 = accessToken1;
            this.triggerUpdateCommand.AccessToken2 = accessToken2;
            this.triggerUpdateCommand.AccessToken3 = accessToken3;
            this.triggerUpdateCommand.AccessToken4 = accessToken4;
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.triggerUpdateCommand);
            }
        }

        if (this.resetToDefaultsCommand is not null)
        {
            this.resetToDefaultsCommand.AccessToken1 = accessToken1;
            this.resetToDefaultsCommand.AccessToken2 = accessToken2;
            this.resetToDefaultsCommand.AccessToken3 = accessToken3;
            this.resetToDefaultsCommand.AccessToken4 = accessToken4;
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.resetToDefaultsCommand);
            }
        }

        if (this.muteCommand is not null)
        {
            this.muteCommand.AccessToken1 = accessToken1;
            this.muteCommand.AccessToken2 = accessToken2;
            this.muteCommand.AccessToken3 = accessToken3;
            this.muteCommand.AccessToken4 = accessToken4;
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.muteCommand);
            }
        }

        if (this.unloadShowCommand is not null)
        {
            this.unloadShowCommand.AccessToken1 = accessToken1;
            this.unloadShowCommand.AccessToken2 = accessToken2;
            this.unloadShowCommand.AccessToken3 = accessToken3;
            this.unloadShowCommand.AccessToken4 = accessToken4;
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.unloadShowCommand);
            }
        }

        if (this.setConfigurationCommand is not null)
        {
            this.setConfigurationCommand.AccessToken1 = accessToken1;
            this.setConfigurationCommand.AccessToken2 = accessToken2;
            this.setConfigurationCommand.AccessToken3 = accessToken3;
            this.setConfigurationCommand.AccessToken4 = accessToken4;
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.setConfigurationCommand);
            }
        }

        if (this.setNameCommand is not null)
        {
            this.setNameCommand.AccessToken1 = accessToken1;
            this.setNameCommand.AccessToken2 = accessToken2;
            this.setNameCommand.AccessToken3 = accessToken3;
            this.setNameCommand.AccessToken4 = accessToken4;
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.setNameCommand);
            }
        }

        if (this.setNetworkCommand is not null)
        {
            this.setNetworkCommand.AccessToken1 = accessToken1;
            this.setNetworkCommand.AccessToken2 = accessToken2;
            this.setNetworkCommand.AccessToken3 = accessToken3;
            this.setNetworkCommand.AccessToken4 = accessToken4;
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.setNetworkCommand);
            }
        }

        // The level is refreshed from the license service before hashing, so the hash and the
        // transmitted level always agree even if the license changed since the request was queued.
        if (this.shareLicenseRequest is not null)
        {
            this.shareLicenseRequest.LicenseLevel = (int)this.licenseService.LicenseLevel;
            // Example: an 80-byte shared buffer becomes 84 bytes, with the level's four bytes at
            // offset 80. ValidateHash rebuilds the same layout from the peer's reply.
            var hashData = new byte[sharedChallengeResponse.Length + 4];
            Buffer.BlockCopy(sharedChallengeResponse, 0, hashData, 0, sharedChallengeResponse.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(this.shareLicenseRequest.LicenseLevel), 0, hashData, sharedChallengeResponse.Length, 4);
            lock (Algorithm)
            {
                Algorithm.ComputeHash(hashData);
                var hash = Algorithm.Hash!;
                if (hash.Length != 32)
                {
                    return;
                }
                this.shareLicenseRequest.HashValue1 = BitConverter.ToInt64(hash, 0);
                this.shareLicenseRequest.HashValue2 = BitConverter.ToInt64(hash, 8);
                this.shareLicenseRequest.HashValue3 = BitConverter.ToInt64(hash, 16);
                this.shareLicenseRequest.HashValue4 = BitConverter.ToInt64(hash, 24);
            }
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.shareLicenseRequest);
            }
        }

        if (this.shareLicenseRefresh is not null)
        {
            this.shareLicenseRefresh.LicenseLevel = (int)this.licenseService.LicenseLevel;
            var hashData = new byte[sharedChallengeResponse.Length + 4];
            Buffer.BlockCopy(sharedChallengeResponse, 0, hashData, 0, sharedChallengeResponse.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(this.shareLicenseRefresh.LicenseLevel), 0, hashData, sharedChallengeResponse.Length, 4);
            lock (Algorithm)
            {
                Algorithm.ComputeHash(hashData);
                var hash = Algorithm.Hash!;
                if (hash.Length != 32)
                {
                    return;
                }
                this.shareLicenseRefresh.HashValue1 = BitConverter.ToInt64(hash, 0);
                this.shareLicenseRefresh.HashValue2 = BitConverter.ToInt64(hash, 8);
                this.shareLicenseRefresh.HashValue3 = BitConverter.ToInt64(hash, 16);
                this.shareLicenseRefresh.HashValue4 = BitConverter.ToInt64(hash, 24);
            }
            if (this.Peer?.Device is IRemoteENet2Device device)
            {
                device.SendMessage(this.shareLicenseRefresh);
            }
        }

        // The release uses the plain access tokens and not a level hash, because it carries no
        // license level.
        if (this.shareLicenseRelease is not null)
        {
            this.shareLicenseRelease.AccessToken1 = accessToken1;
            this.shareLicenseRelease.AccessToken2 = accessToken2;
            this.shareLicenseRelease.AccessToken3 = accessToken3;
            this.shareLicenseRelease.AccessToken4 = accessToken4;
            // Because this is the last block, returning here has the same effect as skipping the
            // send.
            if (this.Peer?.Device is not IRemoteENet2Device device)
            {
                return;
            }
            device.SendMessage(this.shareLicenseRelease);
        }
    }

    /// <summary>
    /// Only requests a challenge; the actual messages go out once the peer's subchallenge reaches
    /// UpdateSubchallenge. Nothing happens when the peer's device is not remote.
    /// </summary>
    private void SendCommand()
    {
        if (this.Peer?.Device is IRemoteENet2Device device)
        {
            device.SendMessage(ENet2MessageCreator.CreateENetSympholightChallengeRequest(this.hostIdentifier, this.Peer!.Identifier));
        }
    }

    /// <summary>
    /// Recomputes the license hash the peer should have produced from the current subchallenge, the
    /// identifiers, the password hash and the reported level. It returns true only when all four
    /// 64-bit parts match; a wrong digest length also gives false.
    /// </summary>
    private bool ValidateHash(int licenseLevel, long hashValue1, long hashValue2, long hashValue3, long hashValue4)
    {
        // 52 bytes hold three 16-byte GUIDs plus the 4-byte level; the password hash fills the gap
        // between them.
        var challengeResponse = new byte[52 + this.password.Length];
        Buffer.BlockCopy(this.subchallenge.ToByteArray(), 0, challengeResponse, 0, 16);
        Buffer.BlockCopy(this.hostIdentifier.ToByteArray(), 0, challengeResponse, 16, 16);
        Buffer.BlockCopy(this.Peer!.Identifier.ToByteArray(), 0, challengeResponse, 32, 16);
        Buffer.BlockCopy(this.password, 0, challengeResponse, 48, this.password.Length);
        // The level follows directly after the password hash, matching the layout built in
        // SendAuthorizedCommand.
        Buffer.BlockCopy(BitConverter.GetBytes(licenseLevel), 0, challengeResponse, 48 + this.password.Length, 4);

        long hashValue1Local, hashValue2Local, hashValue3Local, hashValue4Local;
        lock (Algorithm)
        {
            Algorithm.ComputeHash(challengeResponse);
            var hash = Algorithm.Hash!;
            if (hash.Length != 32)
            {
                return false;
            }
            hashValue1Local = BitConverter.ToInt64(hash, 0);
            hashValue2Local = BitConverter.ToInt64(hash, 8);
            hashValue3Local = BitConverter.ToInt64(hash, 16);
            hashValue4Local = BitConverter.ToInt64(hash, 24);
        }

        // A mismatch in any of the first three parts rejects at once; the fourth comparison
        // decides the result otherwise.
        if (hashValue1Local != hashValue1 || hashValue2Local != hashValue2 || hashValue3Local != hashValue3)
        {
            return false;
        }

        return hashValue4Local == hashValue4;
    }
}
