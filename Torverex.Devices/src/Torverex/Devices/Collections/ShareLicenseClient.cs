/*
 * Handles one remote peer that shares this engine's license and sends remote-control commands, and
 * answers each message over the peer's ethernet device. ReceivedSympholightChallenge stores a
 * fresh random challenge and the time it was made. Every other handler then answers
 * ChallengeExpired once the timeout has passed since that challenge. It answers Denied when the
 * peer's four 64-bit tokens differ from a SHA-256 hash over the challenge, both identifiers, the
 * configured password and, for license messages, the license level. License requests and refreshes
 * go to the license manager, and the reply carries tokens built the same way. Command handlers act
 * on the platform, show session, show file manager or configuration. The cached password, the
 * challenge and one static hash object are the state that the token methods share.
 */
using Autofac;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using System;
using System.Security.Cryptography;

namespace Torverex.Devices.Collections {

	/// <summary>
	/// One instance serves one peer, the symphCore passed in. Peer, Name and the peer identifier in
	/// every reply come from it, and the license manager is given this instance as the holder of
	/// any license it grants.
	/// </summary>
	internal sealed class ShareLicenseClient : IShareLicenseClient {

		/// <summary>
		/// Width of the window after the last challenge in which requests and commands are
		/// accepted, in units of HighResolutionCounter.Microseconds. A challenge made at counter
		/// 5,000,000 lets messages through up to 15,000,000; at 15,000,001 the handler answers
		/// ChallengeExpired.
		/// </summary>
		private const long c_challengeTimeout = 10000000L;

		/// <summary>
		/// One SHA-256 instance shared by all instances of this class. Each use runs ComputeHash
		/// and reads Hash inside lock (_md), because a second thread hashing in between would
		/// replace the Hash value being read.
		/// </summary>
		private static readonly HashAlgorithm _md = new SHA256Managed();
		static ShareLicenseClient() {
			_md.Initialize();
		}

		private readonly log4net.ILog _log = log4net.LogManager.GetLogger("ClientShareLicenseClient");
		/// <summary>
		/// Resolved from the container by the field initializer, which runs before the constructor
		/// body.
		/// </summary>
		private readonly ISympholightLicenseManager _licenseManager = IoC.Get<ISympholightLicenseManager>();
		private readonly SymphCore2Sympholight _symphCore;

		private readonly ISympholightConfigurationInternal _configuration;
		private readonly Guid _myIdentifier;
		private readonly Torverex.Contracts.Internal.Engine.IEngineCoreInternal _engineCore;
		private readonly IShowSessionInternal _showSession;
		private readonly Torverex.Contracts.Internal.IPlatformFeatures _platformFeatures;
		private readonly Torverex.Contracts.Internal.IPathHelper _pathHelper;
		private readonly Torverex.Contracts.Internal.ShowManagement.Persistence.IShowFileManager _showFileManager;
		private readonly ISynchronizationTarget _synchronizationTarget;
		private readonly IUserAuthorization _userAuthorization;

		/// <summary>
		/// Cached Base64 text of the password and its decoded bytes. The token methods compare the
		/// text with _configuration.Password and decode again only when the two differ.
		/// </summary>
		private string _passwordString;
		private byte[] _password;

		/// <summary>
		/// Current challenge and the counter value when it was made. Only
		/// ReceivedSympholightChallenge sets them; the timeout checks and every token hash read
		/// them, so a new challenge makes tokens built for the old one fail.
		/// </summary>
		private Guid _challenge;
		private long _challengeCreationTime;


		public ShareLicenseClient(ISympholightConfigurationInternal configuration, Guid myIdentifier, SymphCore2Sympholight symphCore, Torverex.Contracts.Internal.Engine.IEngineCoreInternal engineCore, IShowSessionInternal showSession, Torverex.Contracts.Internal.IPlatformFeatures platformFeatures, Torverex.Contracts.Internal.IPathHelper pathHelper, Torverex.Contracts.Internal.ShowManagement.Persistence.IShowFileManager showFileManager, ISynchronizationTarget synchronizationTarget, Torverex.Contracts.Internal.IUserAuthorization userAuthorization) {

			// Only userAuthorization is checked here, and the password fallback in the constructor
			// calls into it.
			if (userAuthorization == null) {
				throw new ArgumentNullException("userAuthorization");
			}

			_configuration = configuration;
			_myIdentifier = myIdentifier;
			_engineCore = engineCore;
			_showSession = showSession;
			_platformFeatures = platformFeatures;
			_pathHelper = pathHelper;
			_showFileManager = showFileManager;
			_synchronizationTarget = synchronizationTarget;
			_userAuthorization = userAuthorization;

			_symphCore = symphCore;

			// prepare password
			try {
				// If Base64.Decode throws on the configured text, the catch takes the hash of an
				// empty password and writes its Base64 form back into the configuration. The
				// cached text then matches the configuration, so the token methods do not decode
				// it again.
				_passwordString = configuration.Password;
				_password = Base64.Decode(_passwordString);
			} catch (Exception ex) {
				_password = _userAuthorization.GetPasswordHash(string.Empty);
				_passwordString = configuration.Password = Convert.ToBase64String(_password);
			}
		}

		public SymphCore2Sympholight Peer {
			get {
				return _symphCore;
			}
		}

		public string Name {
			get {
				return Peer?.Name;
			}
		}


		public void ReceivedSympholightChallenge() {
			// Each challenge message replaces the previous challenge and restarts the timeout
			// window. The reply carries the new challenge, which the peer must hash into the
			// tokens of its later messages. Nothing is sent when Peer.Device is not a
			// Core2RouterEthernet, and the same holds for every reply in this class.
			_challenge = Guid.NewGuid();
			_challengeCreationTime = HighResolutionCounter.Microseconds;
			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightChallengeResponse(_myIdentifier, Peer.Identifier, _challenge), null);
		}

		public void ReceivedShareLicenseRequest(ENetSympholightShareLicenseRequest shareLicenseRequest) {
			// Checks run in this order: timeout, then tokens, then license. Each failure sends its
			// result code with level and credits zero and returns.
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.ChallengeExpired, 0, 0), null);
				return;
			}

			// The requested level is part of the hashed data, so a request whose level differs
			// from the one the tokens were made over is answered Denied.
			if (!CheckShareLicenseRefresh(shareLicenseRequest.LicenseLevel, shareLicenseRequest.HashValue1, shareLicenseRequest.HashValue2, shareLicenseRequest.HashValue3, shareLicenseRequest.HashValue4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.Denied, 0, 0), null);
				return;
			}

			var hasLicense = false;
			// The raw integer is cast first and Enum.IsDefined decides. An undefined value leaves
			// hasLicense false, and the peer gets Occupied.
			var licenseLevel = (LicenseLevel)shareLicenseRequest.LicenseLevel;
			if (Enum.IsDefined(typeof(LicenseLevel), licenseLevel)) {
				int dmxCredits = 0;
				// Only the WithCredits message type carries DmxCredits; a plain request asks with
				// zero credits.
				ENetSympholightShareLicenseRequestWithCredits shareLicenseRequestWithCredits = shareLicenseRequest as ENetSympholightShareLicenseRequestWithCredits;
				if (shareLicenseRequestWithCredits != null) {
					dmxCredits = shareLicenseRequestWithCredits.DmxCredits;
				}
				// The last argument is false here and true in ReceivedShareLicenseRefresh. A false
				// result from the manager is answered with Occupied.
				hasLicense = _licenseManager.AcquireSymphCorePlayerLicense(this, licenseLevel, dmxCredits, false);
			}

			if (!hasLicense) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.Occupied, 0, 0), null);
				return;
			}

			_log.Info("Licensed client " + Peer.Name + " to use DMX credits.");

			int newDmxCredits = 0;
			// GetSymphCorePlayerLicense returns the level now held and fills newDmxCredits through
			// ref. Both go into the Ok reply, and the reply tokens are hashed over that returned
			// level rather than the requested one.
			var shareLicenseResponse = Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseResponse(_myIdentifier, Peer.Identifier, (int)_licenseManager.GetSymphCorePlayerLicense(ref newDmxCredits), ENetSympholightCommandResult.Ok, newDmxCredits, 0);
			CreateAccessTokens(shareLicenseResponse.LicenseLevel, out shareLicenseResponse.HashValue1, out shareLicenseResponse.HashValue2, out shareLicenseResponse.HashValue3, out shareLicenseResponse.HashValue4);
			(Peer.Device as Core2RouterEthernet)?.SendMessage(shareLicenseResponse, null);
		}

		/// <summary>
		/// Follows the same sequence as ReceivedShareLicenseRequest, with two differences: it uses
		/// the refresh response type and passes true to the manager. A failed acquisition is
		/// answered with Expired instead of Occupied.
		/// </summary>
		public void ReceivedShareLicenseRefresh(ENetSympholightShareLicenseRefresh shareLicenseRefresh) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseRefreshResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.ChallengeExpired, 0, 0), null);
				return;
			}

			if (!CheckShareLicenseRefresh(shareLicenseRefresh.LicenseLevel, shareLicenseRefresh.HashValue1, shareLicenseRefresh.HashValue2, shareLicenseRefresh.HashValue3, shareLicenseRefresh.HashValue4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseRefreshResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.Denied, 0, 0), null);
				return;
			}

			bool hasLicense = false;
			var licenseLevel = (LicenseLevel)shareLicenseRefresh.LicenseLevel;
			if (Enum.IsDefined(typeof(LicenseLevel), licenseLevel)) {
				int dmxCredits = 0;
				ENetSympholightShareLicenseRefreshWithCredits shareLicenseRefreshWithCredits = shareLicenseRefresh as ENetSympholightShareLicenseRefreshWithCredits;
				if (shareLicenseRefreshWithCredits != null) {
					dmxCredits = shareLicenseRefreshWithCredits.DmxCredits;
				}
				hasLicense = _licenseManager.AcquireSymphCorePlayerLicense(this, licenseLevel, dmxCredits, true);
			}

			if (!hasLicense) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseRefreshResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.Expired, 0, 0), null);
				return;
			}

			int newDmxCredits = 0;
			var shareLicenseRefreshResponse = Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseRefreshResponse(_myIdentifier, Peer.Identifier, (int)_licenseManager.GetSymphCorePlayerLicense(ref newDmxCredits), ENetSympholightCommandResult.Ok, newDmxCredits, 0);
			CreateAccessTokens(shareLicenseRefreshResponse.LicenseLevel, out shareLicenseRefreshResponse.HashValue1, out shareLicenseRefreshResponse.HashValue2, out shareLicenseRefreshResponse.HashValue3, out shareLicenseRefreshResponse.HashValue4);
			(Peer.Device as Core2RouterEthernet)?.SendMessage(shareLicenseRefreshResponse, null);
		}

		/// <summary>
		/// Release tokens are checked over the challenge, both identifiers and the password, with
		/// no license level in the hashed data.
		/// </summary>
		public void ReceivedShareLicenseRelease(ENetSympholightShareLicenseRelease shareLicenseRelease) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.ChallengeExpired, 0, 0), null);
				return;
			}

			if (!CheckShareLicenseRelease(shareLicenseRelease.AccessToken1, shareLicenseRelease.AccessToken2, shareLicenseRelease.AccessToken3, shareLicenseRelease.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.Denied, 0, 0), null);
				return;
			}

			// The license held for this instance is released before the Ok reply is built. The
			// reply tokens are hashed over the reply's LicenseLevel field, which the creator call
			// is given as zero.
			_licenseManager.ReleaseLicense(this);

			_log.Info("Released client " + Peer.Name + " from using DMX credits.");

			var shareLicenseRelaseResponse = Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENet2ShareLicenseResponse(_myIdentifier, Peer.Identifier, 0, ENetSympholightCommandResult.Ok, 0, 0);
			CreateAccessTokens(shareLicenseRelaseResponse.LicenseLevel, out shareLicenseRelaseResponse.HashValue1, out shareLicenseRelaseResponse.HashValue2, out shareLicenseRelaseResponse.HashValue3, out shareLicenseRelaseResponse.HashValue4);
			(Peer.Device as Core2RouterEthernet)?.SendMessage(shareLicenseRelaseResponse, null);
		}

		/// <summary>
		/// The command handlers follow one pattern: timeout check, token check without a license
		/// level, then Ok is sent before the action runs.
		/// </summary>
		public void ReceivedRestartCommand(ENetSympholightRestartCommand restartCommand) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.RestartCommand, ENetSympholightCommandResult.ChallengeExpired), null);
				return;
			}

			if (!CheckShareLicenseRelease(restartCommand.AccessToken1, restartCommand.AccessToken2, restartCommand.AccessToken3, restartCommand.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.RestartCommand, ENetSympholightCommandResult.Denied), null);
				return;
			}

			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.RestartCommand, ENetSympholightCommandResult.Ok), null);

			// Ok has already been sent at this point, so the peer receives Ok even when CanRestart
			// is false and nothing happens.
			if (_platformFeatures.CanRestart) {
				_platformFeatures.Restart();
			}
		}

		public void ReceivedTriggerUpdateCommand(ENetSympholightTriggerUpdateCommand updateCommand) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.TriggerUpdateCommand, ENetSympholightCommandResult.ChallengeExpired), null);
				return;
			}

			if (!CheckShareLicenseRelease(updateCommand.AccessToken1, updateCommand.AccessToken2, updateCommand.AccessToken3, updateCommand.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.TriggerUpdateCommand, ENetSympholightCommandResult.Denied), null);
				return;
			}

			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.TriggerUpdateCommand, ENetSympholightCommandResult.Ok), null);

			// An update runs only when the platform supports it and CheckForUpdate reports true.
			// In the other cases the peer has still received Ok.
			if (_platformFeatures.CanTriggerUpdate) {
				if (_platformFeatures.CheckForUpdate()) {
					_platformFeatures.TriggerUpdate();
				}
			}
		}

		public void ReceivedResetToDefaultsCommand(ENetSympholightResetToDefaultsCommand resetToDefaultsCommand) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.ResetToDefaultsCommand, ENetSympholightCommandResult.ChallengeExpired), null);
				return;
			}

			if (!CheckShareLicenseRelease(resetToDefaultsCommand.AccessToken1, resetToDefaultsCommand.AccessToken2, resetToDefaultsCommand.AccessToken3, resetToDefaultsCommand.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.ResetToDefaultsCommand, ENetSympholightCommandResult.Denied), null);
				return;
			}

			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.ResetToDefaultsCommand, ENetSympholightCommandResult.Ok), null);

			// As with restart, Ok comes before this check and is sent whether or not CanReset is
			// true.
			if (_platformFeatures.CanReset) {
				_platformFeatures.Reset();
			}
		}

		public void ReceivedMuteCommand(ENetSympholightMuteCommand muteCommand) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.MuteCommand, ENetSympholightCommandResult.ChallengeExpired), null);
				return;
			}

			if (!CheckShareLicenseRelease(muteCommand.AccessToken1, muteCommand.AccessToken2, muteCommand.AccessToken3, muteCommand.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.MuteCommand, ENetSympholightCommandResult.Denied), null);
				return;
			}

			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.MuteCommand, ENetSympholightCommandResult.Ok), null);

			// Any positive DoMute mutes; zero or a negative value unmutes.
			var doMute = muteCommand.DoMute > 0;
			// SetMuted is handed to the synchronization target instead of being called directly on
			// the receiving thread.
			_synchronizationTarget.ExecuteSynchronized(() => {
				_showSession.SetMuted(doMute);
			});

			// The logged address falls back to n/a when the peer has no device. The other logging
			// handlers below use the same pattern.
			var ipAddress = "n/a";
			var remoteENetDevice = Peer.Device;
			if (remoteENetDevice != null) {
				ipAddress = remoteENetDevice.IpAddress.ToString();
			}
			// A doMute of true is logged as lights off, and false as on.
			var lightOutputState = doMute ? "off" : "on";
			_log.Info($"Received remote control command to set all lights {lightOutputState}: Client \"{Peer.Name}\" at IP {ipAddress}.");
		}

		public void ReceivedUnloadShowCommand(ENetSympholightUnloadShowCommand unloadShowCommand) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.UnloadShowCommand, ENetSympholightCommandResult.ChallengeExpired), null);
				return;
			}

			if (!CheckShareLicenseRelease(unloadShowCommand.AccessToken1, unloadShowCommand.AccessToken2, unloadShowCommand.AccessToken3, unloadShowCommand.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.UnloadShowCommand, ENetSympholightCommandResult.Denied), null);
				return;
			}

			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.UnloadShowCommand, ENetSympholightCommandResult.Ok), null);

			// The show is unloaded by calling CreateNewShow on the show file manager. Like the
			// mute change, this runs through the synchronization target.
			_synchronizationTarget.ExecuteSynchronized(() => {
				_showFileManager.CreateNewShow(true);
			});

			var ipAddress = "n/a";
			var remoteENetDevice = Peer.Device;
			if (remoteENetDevice != null) {
				ipAddress = remoteENetDevice.IpAddress.ToString();
			}
			_log.Info($"Received remote control command to unload show: Client \"{Peer.Name}\" at IP {ipAddress}.");
		}

		/// <summary>
		/// Unlike the commands above, the configuration, name and network handlers apply their
		/// change first and send Ok last.
		/// </summary>
		public void ReceivedSetConfiguration(ENetSympholightSetConfiguration setConfiguration) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetConfiguration, ENetSympholightCommandResult.ChallengeExpired), null);
				return;
			}

			if (!CheckShareLicenseRelease(setConfiguration.AccessToken1, setConfiguration.AccessToken2, setConfiguration.AccessToken3, setConfiguration.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetConfiguration, ENetSympholightCommandResult.Denied), null);
				return;
			}

			// apply configuration values
			_configuration.IsAutoRestoreProjectEnabled = setConfiguration.AutoRestoreShow != 0;
			// For both flags, zero maps to false and any other value to true.
			_configuration.IsAutomaticNodeReplacementEnabled = setConfiguration.AutomaticNodeReplacementMode != 0;
			// A MaximumLogFileAge of zero or less leaves the stored value unchanged.
			if (setConfiguration.MaximumLogFileAge > 0) {
				_configuration.MaximumLogFileAge = setConfiguration.MaximumLogFileAge;
			}
			_configuration.TimezoneIndex = setConfiguration.TimezoneIndex;
			int engineFps = setConfiguration.EngineFps;
			// EngineFps is clamped: zero or a negative value takes DefaultEngineFps, and a value
			// above MaximumEngineFps takes the maximum. With 60 the update interval becomes
			// 1000000 / 60 = 16666 by integer division.
			if (engineFps <= 0) {
				engineFps = _engineCore.DefaultEngineFps;
			} else if (engineFps > _engineCore.MaximumEngineFps) {
				engineFps = _engineCore.MaximumEngineFps;
			}
			_configuration.EngineFps = (byte)engineFps;
			_engineCore.UpdateInterval = 1000000 / engineFps;

			// Save failures are logged inside SaveConfigurationToFile and not thrown. The peer
			// still gets Ok even if the change is held only in memory.
			SaveConfigurationToFile();

			var ipAddress = "n/a";
			var remoteENetDevice = Peer.Device;
			if (remoteENetDevice != null) {
				ipAddress = remoteENetDevice.IpAddress.ToString();
			}
			_log.Info($"Received remote control command to update the configuration: Client \"{Peer.Name}\" at IP {ipAddress}.");

			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetConfiguration, ENetSympholightCommandResult.Ok), null);
		}

		public void ReceivedSetName(ENetSympholightSetName setName) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetName, ENetSympholightCommandResult.ChallengeExpired), null);
				return;
			}

			if (!CheckShareLicenseRelease(setName.AccessToken1, setName.AccessToken2, setName.AccessToken3, setName.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetName, ENetSympholightCommandResult.Denied), null);
				return;
			}

			// A null name is stored as an empty string before saving.
			_configuration.Name = setName.DeviceName ?? string.Empty;

			SaveConfigurationToFile();

			var ipAddress = "n/a";
			var remoteENetDevice = Peer.Device;
			if (remoteENetDevice != null) {
				ipAddress = remoteENetDevice.IpAddress.ToString();
			}
			_log.Info($"Received remote control command to change device name: Client \"{Peer.Name}\" at IP {ipAddress}. New name: {_configuration.Name}");

			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetName, ENetSympholightCommandResult.Ok), null);
		}

		public void ReceivedSetNetwork(ENetSympholightSetNetwork setNetwork) {
			if (HighResolutionCounter.Microseconds > _challengeCreationTime + c_challengeTimeout) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetNetwork, ENetSympholightCommandResult.ChallengeExpired), null);
				return;
			}

			if (!CheckShareLicenseRelease(setNetwork.AccessToken1, setNetwork.AccessToken2, setNetwork.AccessToken3, setNetwork.AccessToken4)) {
				(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetNetwork, ENetSympholightCommandResult.Denied), null);
				return;
			}

			// Only the port 1 configuration, address, mask and gateway from the message are passed
			// to the platform.
			_platformFeatures.ApplyNetworkSettings("SET_XMLRPC_NETWORK_CONFIGURATION", new ENet.Management.NetworkPortSettings(setNetwork.NetworkPort1Configuration, setNetwork.NetworkPort1IpAddress, setNetwork.NetworkPort1SubnetMask, setNetwork.NetworkPort1Gateway));

			var ipAddress = "n/a";
			var remoteENetDevice = Peer.Device;
			if (remoteENetDevice != null) {
				ipAddress = remoteENetDevice.IpAddress.ToString();
			}
			_log.Info($"Received remote control command to update the network settings: Client \"{Peer.Name}\" at IP {ipAddress}.");

			(Peer.Device as Core2RouterEthernet)?.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetSympholightCommandResponse(_myIdentifier, Peer.Identifier, MessageLayer2Sympholight.SetNetwork, ENetSympholightCommandResult.Ok), null);
		}

		public void RefreshSharedLicense() {
		}

		public void NotifyShareLicenseReleased() {
		}

		public bool IsCurrentlySharingLicense {
			get {
				// This is a reference comparison: it is true only when the license manager's
				// current master is this exact instance.
				return (_licenseManager.GetSympholightMaster() == this);
			}
		}

		/// <summary>
		/// This function locks resources!
		/// </summary>
		private void CreateAccessTokens(int licenseLevel, out long accessToken1, out long accessToken2, out long accessToken3, out long accessToken4) {

			// get current password
			if (!(_passwordString == _configuration.Password)) {
				// Uses the same password refresh as the constructor. It decodes again only when
				// the configured text changed, and falls back to the empty-password hash, written
				// back, when decoding throws.
				try {
					_passwordString = _configuration.Password;
					_password = Base64.Decode(_passwordString);
				} catch (Exception ex) {
					_password = _userAuthorization.GetPasswordHash(string.Empty);
					_passwordString = _configuration.Password = Convert.ToBase64String(_password);
				}
			}

			// The buffer holds, in order, bytes 0 to 15 the challenge, 16 to 31 the peer
			// identifier and 32 to 47 our own identifier. Then come the password bytes and the
			// 4-byte license level from BitConverter. With a 32-byte password the buffer is 52 +
			// 32 = 84 bytes, and the level sits in bytes 80 to 83.
			var data = new byte[52 + _password.Length];
			Buffer.BlockCopy(_challenge.ToByteArray(), 0, data, 0, 16);
			Buffer.BlockCopy(Peer.Identifier.ToByteArray(), 0, data, 16, 16);
			Buffer.BlockCopy(_myIdentifier.ToByteArray(), 0, data, 32, 16);
			Buffer.BlockCopy(_password, 0, data, 48, _password.Length);
			Buffer.BlockCopy(BitConverter.GetBytes(licenseLevel), 0, data, 48 + _password.Length, 4);

			// Hash is read under the same lock as ComputeHash. Its 32 bytes become four Int64
			// values at offsets 0, 8, 16 and 24, read by BitConverter in machine byte order.
			lock (_md) {
				_md.ComputeHash(data);

				var hash = _md.Hash;
				// check array length
				if (hash.Length == 32) {
					accessToken1 = BitConverter.ToInt64(hash, 0);
					accessToken2 = BitConverter.ToInt64(hash, 8);
					accessToken3 = BitConverter.ToInt64(hash, 16);
					accessToken4 = BitConverter.ToInt64(hash, 24);
				} else {
					// A hash of any other length gives four zero tokens here, while the check
					// methods return false in that case.
					accessToken1 = 0;
					accessToken2 = 0;
					accessToken3 = 0;
					accessToken4 = 0;
				}
			}

		}

		private void SaveConfigurationToFile() {
			try {
				// FileMode.Create creates the settings file or truncates an existing one.
				// FileShare.Read lets other readers open it while it is being written.
				using (System.IO.FileStream fs = new System.IO.FileInfo(_pathHelper.GetPath(RootPathKind.LocalApplicationData, VersionedPath.SymphonyPro, "SympholightSettings.config")).Open(System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read)) {
					_configuration.SaveToXml(fs);
				}
			} catch (Exception) {
				// Any exception, from the path lookup, opening the file or SaveToXml, ends here as
				// a warning, and callers are not told the save failed.
				_log.Warn("Unable to save the configuration file for this Symphonyte engine. Configuration changes will not be retained after a reboot.");
			}
		}

		/// <summary>
		/// Recomputes the tokens that CreateAccessTokens would produce for this level and the
		/// current challenge, and compares all four. Any mismatch returns false.
		/// </summary>
		private bool CheckShareLicenseRefresh(int licenseLevel, long accessToken1, long accessToken2, long accessToken3, long accessToken4) {
			// get current password
			if (!(_passwordString == _configuration.Password)) {
				try {
					_passwordString = _configuration.Password;
					_password = Base64.Decode(_passwordString);
				} catch (Exception ex) {
					_password = _userAuthorization.GetPasswordHash(string.Empty);
					_passwordString = _configuration.Password = Convert.ToBase64String(_password);
				}
			}

			// Uses the same 52-plus-password-length layout as CreateAccessTokens, so tokens made
			// for level L pass only when L is the level passed in here.
			var data = new byte[52 + _password.Length];
			Buffer.BlockCopy(_challenge.ToByteArray(), 0, data, 0, 16);
			Buffer.BlockCopy(Peer.Identifier.ToByteArray(), 0, data, 16, 16);
			Buffer.BlockCopy(_myIdentifier.ToByteArray(), 0, data, 32, 16);
			Buffer.BlockCopy(_password, 0, data, 48, _password.Length);
			Buffer.BlockCopy(BitConverter.GetBytes(licenseLevel), 0, data, 48 + _password.Length, 4);

			long accessTokenTest1;
			long accessTokenTest2;
			long accessTokenTest3;
			long accessTokenTest4;
			lock (_md) {
				_md.ComputeHash(data);

				var hash = _md.Hash;
				// check array length
				if (hash.Length != 32) {
					return false;
				}

				accessTokenTest1 = BitConverter.ToInt64(hash, 0);
				accessTokenTest2 = BitConverter.ToInt64(hash, 8);
				accessTokenTest3 = BitConverter.ToInt64(hash, 16);
				accessTokenTest4 = BitConverter.ToInt64(hash, 24);
			}

			// The expected values are copied out under the lock and compared after it is released.
			return (accessToken1 == accessTokenTest1) && (accessToken2 == accessTokenTest2) && (accessToken3 == accessTokenTest3) && (accessToken4 == accessTokenTest4);
		}

		/// <summary>
		/// Token check for release and all command messages. It works like
		/// CheckShareLicenseRefresh, but without the license level in the hashed data.
		/// </summary>
		private bool CheckShareLicenseRelease(long accessToken1, long accessToken2, long accessToken3, long accessToken4) {
			// get current password
			if (!(_passwordString == _configuration.Password)) {
				try {
					_passwordString = _configuration.Password;
					_password = Base64.Decode(_passwordString);
				} catch (Exception ex) {
					_password = _userAuthorization.GetPasswordHash(string.Empty);
					_passwordString = _configuration.Password = Convert.ToBase64String(_password);
				}
			}

			// Holds the challenge, peer identifier, own identifier and password, in that order. A
			// 32-byte password gives 48 + 32 = 80 bytes.
			var data = new byte[48 + _password.Length];
			Buffer.BlockCopy(_challenge.ToByteArray(), 0, data, 0, 16);
			Buffer.BlockCopy(Peer.Identifier.ToByteArray(), 0, data, 16, 16);
			Buffer.BlockCopy(_myIdentifier.ToByteArray(), 0, data, 32, 16);
			Buffer.BlockCopy(_password, 0, data, 48, _password.Length);

			long accessTokenTest1;
			long accessTokenTest2;
			long accessTokenTest3;
			long accessTokenTest4;
			lock (_md) {
				_md.ComputeHash(data);

				var hash = _md.Hash;
				// check array length
				if (hash.Length != 32) {
					return false;
				}

				accessTokenTest1 = BitConverter.ToInt64(hash, 0);
				accessTokenTest2 = BitConverter.ToInt64(hash, 8);
				accessTokenTest3 = BitConverter.ToInt64(hash, 16);
				accessTokenTest4 = BitConverter.ToInt64(hash, 24);
			}

			return (accessToken1 == accessTokenTest1) && (accessToken2 == accessTokenTest2) && (accessToken3 == accessTokenTest3) && (accessToken4 == accessTokenTest4);
		}
	}
}
