/*
 * Runs one remote peer's authenticated control session over the ENet2 link. SendChallenge sets a
 * random challenge and a timestamp. Each license or command handler then checks, in order, that
 * the timestamp is no more than ten seconds old, and that the message's four 64-bit values equal a
 * SHA-256 over the challenge, both device identifiers and the stored password hash. Only then does
 * it act and reply. The password hash is cached and reloaded whenever the configuration's Base64
 * text changes. One static hash instance is shared by all sessions under a lock.
 */
using Autofac;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using IPathHelper = Torverex.Contracts.Internal.IPathHelper;
using log4net;
using System;
using System.Security.Cryptography;
using Torverex.Contracts;
using System.IO;

namespace Torverex.Devices.Interfaces.RemoteControl
{
	/// <summary>
	/// Session state for a single peer. It also acts as a license-sharing source, and the shared
	/// licensing service recognises the sharing session by reference (see
	/// IsCurrentlySharingLicense).
	/// </summary>
	internal sealed class RemoteControlSession : ISharedLicensingSource
	{
		/// <summary>
		/// Only userAuthorization is null-checked, because the password fallback below calls it
		/// straight away. The password is read here, and the later checks read it again whenever
		/// the configuration's Base64 text differs from the cached copy.
		/// </summary>
		public RemoteControlSession(ISympholightConfigurationInternal configuration, Guid localId, ILiveENet2InterfaceSympholight peer, IEngineCoreInternal engineCore, IDevicesManagerInternal devicesManager, IPlatformFeatures platformFeatures, IPathHelper pathHelper, IShowFileManager showFileManager, ISynchronizationTarget synchronizationTarget, IUserAuthorization userAuthorization)
		{
			if (userAuthorization == null) throw new ArgumentNullException("userAuthorization");

			_configuration = configuration;
			_localId = localId;
			_engineCore = engineCore;
			_devicesManager = devicesManager;
			_platformFeatures = platformFeatures;
			_pathHelper = pathHelper;
			_showFileManager = showFileManager;
			_synchronizationTarget = synchronizationTarget;
			_userAuthorization = userAuthorization;
			Peer = peer;

			// If the configured password cannot be decoded from Base64, the catch uses the hash
			// the authorization service returns for an empty password. It also writes that hash,
			// Base64-encoded, back into the configuration, so the cache and the configuration
			// agree afterwards.
			try
			{
				_currentPasswordBase64 = configuration.Password;
				_currentPasswordHash = Torverex.Base.Utils.Base64.Decode(_currentPasswordBase64);
			}
			catch (Exception)
			{
				_currentPasswordHash = _userAuthorization.GetPasswordHash(string.Empty);
				_currentPasswordBase64 = _configuration.Password = Convert.ToBase64String(_currentPasswordHash);
			}
		}

		/// <summary>
		/// Set once in the constructor. Replies reach the peer only when Peer.Device is an
		/// IRemoteENet2Device. Otherwise the reply is dropped without notice while the handler's
		/// action still runs.
		/// </summary>
		public ILiveENet2InterfaceSympholight Peer
		{
			get;
		}
		/// <summary>
		/// Null when there is no peer.
		/// </summary>
		public string Name => Peer?.Name;

		/// <summary>
		/// Opens a new ten-second window. Every check hashes _currentChallenge, so replacing it
		/// makes any token or hash built for the previous challenge fail.
		/// </summary>
		public void SendChallenge()
		{
			_currentChallenge = Guid.NewGuid();
			// Each handler compares the current counter against this value plus ten seconds' worth
			// of ticks.
			_challengeGenerationTimestamp = HighResolutionCounter.Microseconds;
			// The challenge goes to the peer with this device's identifier and the peer's
			// identifier, the same two identifiers that are hashed later.
			var challengeMessage = ENet2MessageCreator.CreateENetSympholightChallengeResponse(_localId, Peer.Identifier, _currentChallenge);
			(Peer.Device as IRemoteENet2Device)?.SendMessage(challengeMessage);
		}

		/// <summary>
		/// Grants the peer a share of this device's license. Replies are ChallengeExpired after the
		/// ten-second window, and Denied when the hash, which covers the requested level, does not
		/// match. They are Occupied when the level is undefined or the licensing service refuses.
		/// On success the reply carries the level and DMX credits the service reports as not
		/// shared, and is signed by PrepareLicenseResponse.
		/// </summary>
		public void HandleLicenseRequest(ENetSympholightShareLicenseRequest shareLicenseRequest)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENet2ShareLicenseResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.ChallengeExpired, 0, 0);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check hash
				if (!CheckShareLicenseHashValid(shareLicenseRequest.LicenseLevel, shareLicenseRequest.HashValue1, shareLicenseRequest.HashValue2, shareLicenseRequest.HashValue3, shareLicenseRequest.HashValue4))
				{
					// hash invalid -> send response
					var deniedResponse = ENet2MessageCreator.CreateENet2ShareLicenseResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.Denied, 0, 0);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// The wire value is cast without a check. Enum.IsDefined below filters out
					// numbers with no enum member, and those end in the Occupied reply even when
					// their hash was valid.
					var licenseLevel = (LicenseLevel)shareLicenseRequest.LicenseLevel;
					bool accepted = false;
					if (Enum.IsDefined(typeof(LicenseLevel), licenseLevel))
					{
						int dmxCredits = 0;
						// Only the with-credits message variant carries DMX credits; a plain
						// request asks for zero.
						if (shareLicenseRequest is ENetSympholightShareLicenseRequestWithCredits requestWithCredits)
						{
							dmxCredits = requestWithCredits.DmxCredits;
						}
						// try to currently stop sharing and to start sharing a given license level
						accepted = _sharedLicensingService.TryShareLicense(this, licenseLevel, dmxCredits, false);
					}
					// Every refusal, including an undefined level, is answered as Occupied.
					if (!accepted)
					{
						// not in all cases a denied response is appropriate. 
						// Here it is assumed that the server is currently sharing.
						var deniedResponse = ENet2MessageCreator.CreateENet2ShareLicenseResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.Occupied, 0, 0);
						(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
					}
					else
					{
						_log.Info($"Started sharing the license with {Peer.Name}.");

						// license claimed -> compose response
						int dmxCredits;
						// GetNonSharedLicenseLevel supplies both the reply's level and, through
						// its out parameter, its DMX credits. The hash below is taken from
						// response.LicenseLevel after the message is built, so it covers exactly
						// the level that is sent.
						var response = ENet2MessageCreator.CreateENet2ShareLicenseResponse(_localId, Peer.Identifier, (int)_sharedLicensingService.GetNonSharedLicenseLevel(out dmxCredits), ENetSympholightCommandResult.Ok, dmxCredits, 0);

						// populate hash fields
						this.PrepareLicenseResponse(response.LicenseLevel, out response.HashValue1, out response.HashValue2, out response.HashValue3, out response.HashValue4);
						(Peer.Device as IRemoteENet2Device)?.SendMessage(response);
					}
				}
			}

		}

		/// <summary>
		/// Follows the same flow as HandleLicenseRequest, with two differences. It passes true as
		/// the last TryShareLicense argument, and it answers a refusal with Expired instead of
		/// Occupied. Each refresh must still match the current challenge, so a refresh sent more
		/// than ten seconds after the last SendChallenge gets ChallengeExpired.
		/// </summary>
		public void HandleLicenseRefresh(ENetSympholightShareLicenseRefresh shareLicenseRefresh)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENet2ShareLicenseRefreshResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.ChallengeExpired, 0, 0);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check hash
				if (!CheckShareLicenseHashValid(shareLicenseRefresh.LicenseLevel, shareLicenseRefresh.HashValue1, shareLicenseRefresh.HashValue2, shareLicenseRefresh.HashValue3, shareLicenseRefresh.HashValue4))
				{
					// hash invalid -> send response
					var deniedResponse = ENet2MessageCreator.CreateENet2ShareLicenseRefreshResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.Denied, 0, 0);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// Unchecked cast, guarded by Enum.IsDefined as in HandleLicenseRequest.
					var licenseLevel = (LicenseLevel)shareLicenseRefresh.LicenseLevel;
					bool accepted = false;
					if (Enum.IsDefined(typeof(LicenseLevel), licenseLevel))
					{
						int dmxCredits = 0;
						if (shareLicenseRefresh is ENetSympholightShareLicenseRefreshWithCredits refreshWithCredits)
						{
							dmxCredits = refreshWithCredits.DmxCredits;
						}
						// try to currently stop sharing and to start sharing a given license level
						accepted = _sharedLicensingService.TryShareLicense(this, licenseLevel, dmxCredits, true);
					}
					// Undefined levels also land here and are answered with Expired.
					if (!accepted)
					{
						// not in all cases an expired response is appropriate. 
						// Here it is assumed that the server is not currently sharing. Thus the current license was expired.
						var expiredResponse = ENet2MessageCreator.CreateENet2ShareLicenseRefreshResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.Expired, 0, 0);
						(Peer.Device as IRemoteENet2Device)?.SendMessage(expiredResponse);
					}
					else
					{
						// license refreshed -> compose response
						int dmxCredits;
						// The reply's level and credits come from the licensing service, and the
						// reply is then signed over that level.
						var response = ENet2MessageCreator.CreateENet2ShareLicenseRefreshResponse(_localId, Peer.Identifier, (int)_sharedLicensingService.GetNonSharedLicenseLevel(out dmxCredits), ENetSympholightCommandResult.Ok, dmxCredits, 0);

						// populate hash fields
						this.PrepareLicenseResponse(response.LicenseLevel, out response.HashValue1, out response.HashValue2, out response.HashValue3, out response.HashValue4);
						(Peer.Device as IRemoteENet2Device)?.SendMessage(response);
					}
				}
			}
		}

		/// <summary>
		/// Ends this peer's license share. Unlike request and refresh, it is authorized by
		/// CheckAccess, whose hash omits the license level. The Ok reply carries level 0, and its
		/// hash fields are computed over level 0.
		/// </summary>
		public void HandleLicenseRelease(ENetSympholightShareLicenseRelease shareLicenseRelease)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENet2ShareLicenseResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.ChallengeExpired, 0, 0);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(shareLicenseRelease.AccessToken1, shareLicenseRelease.AccessToken2, shareLicenseRelease.AccessToken3, shareLicenseRelease.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENet2ShareLicenseResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.Denied, 0, 0);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// release license
					_sharedLicensingService.ReleaseShareLicense(this);
					_log.Info($"Stopped sharing the license with {Peer.Name}.");

					// prepare answer
					var response = ENet2MessageCreator.CreateENet2ShareLicenseResponse(_localId, Peer.Identifier, 0, ENetSympholightCommandResult.Ok, 0, 0);

					// populate hash fields
					this.PrepareLicenseResponse(response.LicenseLevel, out response.HashValue1, out response.HashValue2, out response.HashValue3, out response.HashValue4);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(response);
				}
			}
		}

		/// <summary>
		/// Restart, update and reset follow one pattern. Once the expiry check and CheckAccess
		/// pass, the Ok reply is sent before the platform action, so the peer has its answer before
		/// the device may go down. Ok is sent even when the platform cannot perform the action.
		/// </summary>
		public void HandleRestartCommand(ENetSympholightRestartCommand restartCommand)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.RestartCommand, ENetSympholightCommandResult.ChallengeExpired);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(restartCommand.AccessToken1, restartCommand.AccessToken2, restartCommand.AccessToken3, restartCommand.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.RestartCommand, ENetSympholightCommandResult.Denied);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// respond and restart
					var response = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.RestartCommand, ENetSympholightCommandResult.Ok);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(response);

					// Where CanRestart is false, the command does nothing beyond the Ok reply.
					if (_platformFeatures.CanRestart)
					{
						_platformFeatures.Restart();
					}
				}
			}
		}

		/// <summary>
		/// Follows the pattern of HandleRestartCommand. The update starts only when the platform
		/// supports it and CheckForUpdate returns true. Because &amp;&amp; short-circuits,
		/// CheckForUpdate is never called when CanTriggerUpdate is false.
		/// </summary>
		public void HandleTriggerUpdateCommand(ENetSympholightTriggerUpdateCommand triggerUpdateCommand)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.TriggerUpdateCommand, ENetSympholightCommandResult.ChallengeExpired);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(triggerUpdateCommand.AccessToken1, triggerUpdateCommand.AccessToken2, triggerUpdateCommand.AccessToken3, triggerUpdateCommand.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.TriggerUpdateCommand, ENetSympholightCommandResult.Denied);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// respond and if possible to trigger update
					var response = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.TriggerUpdateCommand, ENetSympholightCommandResult.Ok);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(response);

					if (_platformFeatures.CanTriggerUpdate && _platformFeatures.CheckForUpdate())
					{
						_platformFeatures.TriggerUpdate();
					}
				}
			}
		}

		/// <summary>
		/// Follows the pattern of HandleRestartCommand, gated on CanReset.
		/// </summary>
		public void HandleResetToDefaultsCommand(ENetSympholightResetToDefaultsCommand resetToDefaultsCommand)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.ResetToDefaultsCommand, ENetSympholightCommandResult.ChallengeExpired);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(resetToDefaultsCommand.AccessToken1, resetToDefaultsCommand.AccessToken2, resetToDefaultsCommand.AccessToken3, resetToDefaultsCommand.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.ResetToDefaultsCommand, ENetSympholightCommandResult.Denied);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// respond and if possible reset
					var response = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.ResetToDefaultsCommand, ENetSympholightCommandResult.Ok);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(response);

					if (_platformFeatures.CanReset)
					{
						_platformFeatures.Reset();
					}
				}
			}
		}

		/// <summary>
		/// Mutes or unmutes output after the expiry and access checks. The Ok reply goes out before
		/// the change is requested.
		/// </summary>
		public void HandleMuteCommand(ENetSympholightMuteCommand muteCommand)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.MuteCommand, ENetSympholightCommandResult.ChallengeExpired);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(muteCommand.AccessToken1, muteCommand.AccessToken2, muteCommand.AccessToken3, muteCommand.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.MuteCommand, ENetSympholightCommandResult.Denied);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// respond and mute
					var response = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.MuteCommand, ENetSympholightCommandResult.Ok);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(response);

					// Any positive value means mute; zero means unmute.
					var doMute = muteCommand.DoMute > 0;
					// The devices manager change runs through the synchronization target, not
					// directly on the calling thread. doMute is a local, so the lambda captures
					// the value computed here.
					this._synchronizationTarget.ExecuteSynchronized(() => this._devicesManager.SetMuted(doMute));

					// The peer's IP is logged when Peer.Device exists; otherwise the placeholder
					// text is logged.
					var ip = "<unknown>";
					var remote = Peer.Device;
					if (remote != null)
					{ ip = remote.IpAddress.ToString(); }

					string operation = doMute ? "muted" : "unmuted";
					this._log.Info($"Sympholight was {operation} from {Peer.Name}, IP: {ip}.");
				}
			}
		}

		/// <summary>
		/// Replaces the loaded show with a new one after the expiry and access checks, replying Ok
		/// before the replacement is requested.
		/// </summary>
		public void HandleUnloadShowCommand(ENetSympholightUnloadShowCommand unloadShowCommand)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.UnloadShowCommand, ENetSympholightCommandResult.ChallengeExpired);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(unloadShowCommand.AccessToken1, unloadShowCommand.AccessToken2, unloadShowCommand.AccessToken3, unloadShowCommand.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.UnloadShowCommand, ENetSympholightCommandResult.Denied);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// respond and unload the show
					var response = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.UnloadShowCommand, ENetSympholightCommandResult.Ok);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(response);
					// CreateNewShow(true) runs through the synchronization target, like the mute
					// change.
					this._synchronizationTarget.ExecuteSynchronized(() => _showFileManager.CreateNewShow(true));
					var ip = "<unknown>";
					var remote = Peer.Device;
					if (remote != null)
					{ ip = remote.IpAddress.ToString(); }

					this._log.Info($"Sympholight project was deleted by {Peer.Name}, IP: {ip}.");
				}
			}
		}

		/// <summary>
		/// Applies a batch of settings from the peer, saves them with SaveConfiguration, then
		/// replies Ok. The Ok is sent even if saving failed, because SaveConfiguration only logs a
		/// warning.
		/// </summary>
		public void SetConfiguration(ENetSympholightSetConfiguration configuration)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetConfiguration, ENetSympholightCommandResult.ChallengeExpired);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(configuration.AccessToken1, configuration.AccessToken2, configuration.AccessToken3, configuration.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetConfiguration, ENetSympholightCommandResult.Denied);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// Any nonzero wire value enables these flags.
					_configuration.IsAutoRestoreProjectEnabled = configuration.AutoRestoreShow != 0;
					_configuration.IsAutomaticNodeReplacementEnabled = configuration.AutomaticNodeReplacementMode != 0;

					// A zero or negative age leaves the current maximum unchanged instead of
					// overwriting it.
					if (configuration.MaximumLogFileAge > 0)
					{ _configuration.MaximumLogFileAge = configuration.MaximumLogFileAge; }

					// Stored as sent, with no range check here.
					_configuration.TimezoneIndex = configuration.TimezoneIndex;

					// A rate of zero or less falls back to the engine default, and rates above the
					// maximum are clamped. For example, with a maximum of 60 a request of 100
					// becomes 60.
					int fps = configuration.EngineFps;
					if (fps <= 0)
					{ fps = _engineCore.DefaultEngineFps; }
					else if (fps > _engineCore.MaximumEngineFps)
					{ fps = _engineCore.MaximumEngineFps; }

					_configuration.EngineFps = (byte)fps;
					// Derived from the clamped rate: 50 fps gives 1000000 / 50 = 20000.
					_engineCore.UpdateInterval = 1000000 / fps;

					// Writes the whole configuration, including every field set above.
					SaveConfiguration();

					var ip = "<unknown>";
					var remote = Peer.Device;
					if (remote != null)
					{ ip = remote.IpAddress.ToString(); }

					_log.Info($"Sympholight configuration was changed from {Peer.Name}, IP: {ip}.");

					(Peer.Device as IRemoteENet2Device)?.SendMessage(ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetConfiguration, ENetSympholightCommandResult.Ok));
				}
			}
		}

		/// <summary>
		/// Renames the device after the expiry and access checks. A null name from the message is
		/// stored as an empty string, then saved and logged.
		/// </summary>
		public void SetName(ENetSympholightSetName configuration)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetName, ENetSympholightCommandResult.ChallengeExpired);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(configuration.AccessToken1, configuration.AccessToken2, configuration.AccessToken3, configuration.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetName, ENetSympholightCommandResult.Denied);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					// Only the name changes here, but SaveConfiguration writes the whole
					// configuration.
					_configuration.Name = configuration.DeviceName ?? string.Empty;
					SaveConfiguration();

					var ip = "<unknown>";
					var remote = Peer.Device;
					if (remote != null)
					{ ip = remote.IpAddress.ToString(); }

					_log.Info($"Sympholight name was changed from {Peer.Name}, IP: {ip}. New name: {_configuration.Name}");

					(Peer.Device as IRemoteENet2Device)?.SendMessage(ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetName, ENetSympholightCommandResult.Ok));
				}
			}
		}

		/// <summary>
		/// Applies only the first network port's settings, to the interface named "eth0", after the
		/// expiry and access checks. The Ok reply is sent only after ApplyNetworkSettings returns.
		/// </summary>
		public void SetNetwork(ENetSympholightSetNetwork configuration)
		{
			// check challenge expired
			if (HighResolutionCounter.Microseconds > _challengeGenerationTimestamp + HighResolutionCounter.OneSecond * 10)
			{
				// challenge expired -> send response
				var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetNetwork, ENetSympholightCommandResult.ChallengeExpired);
				(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
			}
			else
			{
				// check access
				if (!CheckAccess(configuration.AccessToken1, configuration.AccessToken2, configuration.AccessToken3, configuration.AccessToken4))
				{
					// access denied -> send response
					var deniedResponse = ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetNetwork, ENetSympholightCommandResult.Denied);
					(Peer.Device as IRemoteENet2Device)?.SendMessage(deniedResponse);
				}
				else
				{
					_platformFeatures.ApplyNetworkSettings("eth0", 
						new NetworkPortSettings(	configuration.NetworkPort1Configuration,
													configuration.NetworkPort1IpAddress,
													configuration.NetworkPort1SubnetMask,
													configuration.NetworkPort1Gateway));

					var ip = "<unknown>";
					var remote = Peer.Device;
					if (remote != null)
					{ ip = remote.IpAddress.ToString(); }

					_log.Info($"Sympholight network configuration was changed from {Peer.Name}, IP: {ip}.");

					(Peer.Device as IRemoteENet2Device)?.SendMessage(ENet2MessageCreator.CreateENetSympholightCommandResponse(_localId, Peer.Identifier, ENet.Protocol.MessageLayer2Sympholight.SetNetwork, ENetSympholightCommandResult.Ok));
				}
			}
		}


		#region ISharedLicensingSource

		/// <summary>
		/// Both ISharedLicensingSource callbacks are empty, so refresh and release notifications
		/// from the service leave this session unchanged.
		/// </summary>
		public void RefreshSharedLicense()
		{
		}

		public void NotifyShareLicenseReleased()
		{
		}

		#endregion

		/// <summary>
		/// True only while the licensing service reports this very instance as its sharing source.
		/// </summary>
		public bool IsCurrentlySharingLicense => ReferenceEquals(_sharedLicensingService.GetCurrentSharingSource(), this);

		#region Access code checks

		/// <summary>
		/// Signs a license reply. It hashes, in order, the challenge (16 bytes), the peer
		/// identifier (16), the local identifier (16), the password hash and the level as 4
		/// BitConverter bytes. The 32-byte SHA-256 result is then split into four Int64 values.
		/// With a 32-byte password hash the input is 16+16+16+32+4 = 84 bytes. The layout matches
		/// CheckShareLicenseHashValid, so the peer must build the same field and byte order.
		/// </summary>
		private void PrepareLicenseResponse(int licenseLevel, out long hashValue1, out long hashValue2, out long hashValue3, out long hashValue4)
		{
			// Reloads the password the same way as the constructor, so a password changed in the
			// configuration takes effect at the next check.
			if (_currentPasswordBase64 != _configuration.Password)
			{
				try
				{
					_currentPasswordBase64 = _configuration.Password;
					_currentPasswordHash = Torverex.Base.Utils.Base64.Decode(_currentPasswordBase64);
				}
				catch (Exception)
				{
					_currentPasswordHash = _userAuthorization.GetPasswordHash(string.Empty);
					_currentPasswordBase64 = _configuration.Password = Convert.ToBase64String(_currentPasswordHash);
				}
			}

			var dataArray = new byte[16 + 16 + 16 + _currentPasswordHash.Length + 4];
			Buffer.BlockCopy(_currentChallenge.ToByteArray(), 0, dataArray, 0, 16);
			Buffer.BlockCopy(Peer.Identifier.ToByteArray(), 0, dataArray, 16, 16);
			Buffer.BlockCopy(_localId.ToByteArray(), 0, dataArray, 16 + 16, 16);
			Buffer.BlockCopy(_currentPasswordHash, 0, dataArray, 16 + 16 + 16, _currentPasswordHash.Length);
			Buffer.BlockCopy(BitConverter.GetBytes(licenseLevel), 0, dataArray, 16 + 16 + 16 + _currentPasswordHash.Length, 4);

			// The static hash object is shared by all sessions. ComputeHash and the read of Hash
			// must therefore happen under the same lock, or another session's digest could be read
			// instead.
			lock (_passwordHash)
			{
				_passwordHash.ComputeHash(dataArray);
				var hashArray = _passwordHash.Hash;
				if (hashArray.Length == 32)
				{
					// BitConverter uses the machine's byte order, so each value is the
					// platform-endian reading of eight consecutive digest bytes.
					hashValue1 = BitConverter.ToInt64(hashArray, 0);
					hashValue2 = BitConverter.ToInt64(hashArray, 8);
					hashValue3 = BitConverter.ToInt64(hashArray, 16);
					hashValue4 = BitConverter.ToInt64(hashArray, 24);
				}
				else
				{
					// should never happen when using SHA256
					hashValue1 = hashValue2 = hashValue3 = hashValue4 = 0;
				}
			}
		}

		#endregion

		/// <summary>
		/// Overwrites CoreSettings.xml in the local data path, since FileMode.Create truncates an
		/// existing file, while still allowing readers. Any exception, including one from building
		/// the path, is caught and only logged, so callers carry on as if the save succeeded.
		/// </summary>
		private void SaveConfiguration()
		{
			// Save configuration
			try
			{
				using (var fs = new FileInfo(_pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CoreSettings.xml")).Open(FileMode.Create, FileAccess.Write, FileShare.Read))
				{ _configuration.SaveToXml(fs); }
			}
			catch (Exception)
			{
				_log.Warn("Unable to save the Core configuration. Setting changes since startup will be lost.");
			}
		}

		/// <summary>
		/// Checks the four access tokens of an administrative command. The expected value is the
		/// SHA-256 of challenge, peer identifier, local identifier and password hash, without a
		/// license level, so a 32-byte password hash gives an 80-byte input. All four Int64 parts
		/// must match, and tokens built for an earlier challenge fail once SendChallenge has run
		/// again.
		/// </summary>
		private bool CheckAccess(long accessTokenToCheck1, long accessTokenToCheck2, long accessTokenToCheck3, long accessTokenToCheck4)
		{
			// Reloads the password as in PrepareLicenseResponse before hashing.
			if (_currentPasswordBase64 != _configuration.Password)
			{
				try
				{
					_currentPasswordBase64 = _configuration.Password;
					_currentPasswordHash = Torverex.Base.Utils.Base64.Decode(_currentPasswordBase64);
				}
				catch (Exception)
				{
					_currentPasswordHash = _userAuthorization.GetPasswordHash(string.Empty);
					_currentPasswordBase64 = _configuration.Password = Convert.ToBase64String(_currentPasswordHash);
				}
			}

			var dataArray = new byte[16 + 16 + 16 + _currentPasswordHash.Length];
			Buffer.BlockCopy(_currentChallenge.ToByteArray(), 0, dataArray, 0, 16);
			Buffer.BlockCopy(Peer.Identifier.ToByteArray(), 0, dataArray, 16, 16);
			Buffer.BlockCopy(_localId.ToByteArray(), 0, dataArray, 16 + 16, 16);
			Buffer.BlockCopy(_currentPasswordHash, 0, dataArray, 16 + 16 + 16, _currentPasswordHash.Length);

			long hashValue1;
			long hashValue2;
			long hashValue3;
			long hashValue4;
			lock (_passwordHash)
			{
				_passwordHash.ComputeHash(dataArray);

				var hashArray = _passwordHash.Hash;
				// A digest of any other length rejects the command instead of comparing partial
				// data.
				if (hashArray.Length != 32)
				{
					// should never happen when using SHA256
					return false;
				}

				hashValue1 = BitConverter.ToInt64(hashArray, 0);
				hashValue2 = BitConverter.ToInt64(hashArray, 8);
				hashValue3 = BitConverter.ToInt64(hashArray, 16);
				hashValue4 = BitConverter.ToInt64(hashArray, 24);
			}

			// All four parts must be equal; the comparison stops at the first mismatch.
			return hashValue1 == accessTokenToCheck1 && hashValue2 == accessTokenToCheck2 && hashValue3 == accessTokenToCheck3 && hashValue4 == accessTokenToCheck4;
		}

		/// <summary>
		/// Checks a license request or refresh. The input is the same as in PrepareLicenseResponse,
		/// with the requested level appended, so a hash that is valid for one level fails for any
		/// other level.
		/// </summary>
		private bool CheckShareLicenseHashValid(int licenseLevelToCheck, long hashValueToCheck1, long hashValueToCheck2, long hashValueToCheck3, long hashValueToCheck4)
		{
			if (_currentPasswordBase64 != _configuration.Password)
			{
				try
				{
					_currentPasswordBase64 = _configuration.Password;
					_currentPasswordHash = Torverex.Base.Utils.Base64.Decode(_currentPasswordBase64);
				}
				catch (Exception)
				{
					_currentPasswordHash = _userAuthorization.GetPasswordHash(string.Empty);
					_currentPasswordBase64 = _configuration.Password = Convert.ToBase64String(_currentPasswordHash);
				}
			}

			var dataArray = new byte[16 + 16 + 16 + _currentPasswordHash.Length + 4];
			Buffer.BlockCopy(_currentChallenge.ToByteArray(), 0, dataArray, 0, 16);
			Buffer.BlockCopy(Peer.Identifier.ToByteArray(), 0, dataArray, 16, 16);
			Buffer.BlockCopy(_localId.ToByteArray(), 0, dataArray, 16 + 16, 16);
			Buffer.BlockCopy(_currentPasswordHash, 0, dataArray, 16 + 16 + 16, _currentPasswordHash.Length);
			Buffer.BlockCopy(BitConverter.GetBytes(licenseLevelToCheck), 0, dataArray, 16 + 16 + 16 + _currentPasswordHash.Length, 4);

			long hashValue1;
			long hashValue2;
			long hashValue3;
			long hashValue4;
			lock (_passwordHash)
			{
				_passwordHash.ComputeHash(dataArray);

				var hashArray = _passwordHash.Hash;
				// A digest of any other length counts as an invalid hash.
				if (hashArray.Length != 32)
				{
					// should never happen when using SHA256
					return false;
				}

				hashValue1 = BitConverter.ToInt64(hashArray, 0);
				hashValue2 = BitConverter.ToInt64(hashArray, 8);
				hashValue3 = BitConverter.ToInt64(hashArray, 16);
				hashValue4 = BitConverter.ToInt64(hashArray, 24);
			}

			return hashValue1 == hashValueToCheck1 && hashValue2 == hashValueToCheck2 && hashValue3 == hashValueToCheck3 && hashValue4 == hashValueToCheck4;
		}

		/// <summary>
		/// Every instance of this class shares this named logger.
		/// </summary>
		private readonly ILog _log = LogManager.GetLogger("Log", "Remote Control");

		private readonly ISympholightConfigurationInternal _configuration;
		private readonly Guid _localId;
		private readonly IEngineCoreInternal _engineCore;
		private readonly IDevicesManagerInternal _devicesManager;
		private readonly IPlatformFeatures _platformFeatures;
		private readonly IPathHelper _pathHelper;
		private readonly IShowFileManager _showFileManager;
		private readonly ISynchronizationTarget _synchronizationTarget;
		private readonly IUserAuthorization _userAuthorization;

		/// <summary>
		/// Resolved from the container each time a session is constructed, not passed in like the
		/// other dependencies.
		/// </summary>
		private readonly ISharedLicensingService _sharedLicensingService = IoC.Get<ISharedLicensingService>();
		/// <summary>
		/// The single SHA-256 instance used by all sessions; access is guarded by locking on it.
		/// </summary>
		private static readonly HashAlgorithm _passwordHash;

		/// <summary>
		/// The cached Base64 text and decoded bytes of the configured password. The checks compare
		/// this text with configuration.Password to detect a change.
		/// </summary>
		private string _currentPasswordBase64;
		private byte[] _currentPasswordHash;
		/// <summary>
		/// Both remain at their defaults until SendChallenge runs.
		/// </summary>
		private Guid _currentChallenge;
		private long _challengeGenerationTimestamp;

		/// <summary>
		/// Creates and initializes the shared hash instance once, before the class is first used.
		/// </summary>
		static RemoteControlSession()
		{
			_passwordHash = new SHA256Managed();
			_passwordHash.Initialize();
		}
	}
}
