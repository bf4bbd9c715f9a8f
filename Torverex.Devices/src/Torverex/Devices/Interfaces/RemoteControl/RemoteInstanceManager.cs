/*
 * Keeps one RemoteControlClient and one RemoteControlSession per remote Sympholight instance and
 * routes incoming ENet2 messages to them. Clients handle the replies a peer sends back and are
 * created on first request through GetRemoteControl or GetRemoteClient. Their login and
 * share-license events are re-raised from this manager with the client as value. Sessions handle
 * the requests and commands a peer sends and are created lazily on the first such message. Both
 * lists share one lock and are searched by comparing each entry's Peer with the live interface;
 * RemoveRemoteInstance drops both kinds, releases their share licenses and detaches the events.
 */
using System;
using System.Collections.Generic;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Base.Protection;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Protocol;
using A;

namespace Torverex.Devices.Interfaces.RemoteControl
{
    public class RemoteInstanceManager : IRemoteInstanceManager
    {
        #region Instance Variables

        private readonly ISympholightConfigurationInternal m_configuration;
        private readonly IEngineCoreInternal m_engineCore;
        private readonly Contracts.Internal.DeviceManagement.IDevicesManager m_devicesManager;
        private readonly IPlatformFeatures m_platformFeatures;
        private readonly IPathHelper m_pathHelper;
        private readonly IShowFileManager m_showFileManager;
        private readonly ISynchronizationTarget m_synchronizationTarget;
        private readonly Guid m_engineInstanceId;
        private readonly IUserAuthorization m_userAuthorization;
        /// <summary>
        /// Resolved from the IoC container when the manager is built rather than injected; it is
        /// used only to release share licenses in RemoveRemoteInstance.
        /// </summary>
        private readonly ISharedLicensingService m_networkInterfaceRegistry = IoC.Get<ISharedLicensingService>();

        /// <summary>
        /// Guards both lists below, so each lookup-or-create step is atomic against the others and
        /// against removal.
        /// </summary>
        private readonly object m_exclusive = new object();

        /// <summary>
        /// Holds at most one client per peer, since the only add happens under the lock after a
        /// failed search.
        /// </summary>
        private readonly List<RemoteControlClient> m_remoteClients = new List<RemoteControlClient>();
        /// <summary>
        /// Holds at most one session per peer, for the same reason, in
        /// GetOrCreateShareLicenseClient.
        /// </summary>
        private readonly List<RemoteControlSession> m_networkClients = new List<RemoteControlSession>();
      
        #endregion

        #region Constructor


        public RemoteInstanceManager(ISympholightConfigurationInternal configuration, IEngineCoreInternal engineCore,
            IDevicesManager devicesManager, IPlatformFeatures platformFeatures, 
            IPathHelper pathHelper, IShowFileManager showFileManager, 
            ISynchronizationTarget synchronizationTarget, IUserAuthorization userAuthorization)
        {
            // Only this dependency is checked; it is handed to every client and session created
            // later.
            if (userAuthorization == null)
            {
                throw new ArgumentNullException("userAuthorization");
            }

            m_configuration = configuration;
            m_engineCore = engineCore;
            m_devicesManager = devicesManager;
            m_platformFeatures = platformFeatures;
            m_pathHelper = pathHelper;
            m_showFileManager = showFileManager;
            m_synchronizationTarget = synchronizationTarget;
            // Read once here and passed to every client and session as this instance's own id.
            m_engineInstanceId = configuration.InstanceId;
            m_userAuthorization = userAuthorization;

        }

        #endregion

        #region IRemoteInstanceManager Interface

        /// <summary>
        /// Raised when a login attempt fails.
        /// </summary>
        public event EventHandler<ValueEventArgs<IRemoteControlClient>> LoginFailed;

        /// <summary>
        /// Raised when a login attempt succeeds.
        /// </summary>
        public event EventHandler<ValueEventArgs<IRemoteControlClient>> LoginSucceeded;

        /// <summary>
        /// On request of the manager indicate that a remote instance has been selected as the Sympholight Control Instance.
        /// This is then sent to all connected instances
        /// </summary>
        public event EventHandler<ValueEventArgs<IRemoteControlClient>> ShareLicenseChanged;

        /// <summary>
        /// Retrieves the remote control client to communicate with a remote Sympholight instance.
        /// </summary>
        /// <param name="remoteInstance">Identifies the remote Sympholight instance.</param>
        /// <returns>The interface to this other Sympholight instance that remote instance represents.
        /// Null if the remote instance does not represent a Sympholight instance.</returns>
        public RemoteControlClient GetRemoteControl(ILiveDevice remoteInstance)
        {
            // Only live Sympholight interfaces stand for remote instances; any other live device
            // gets null.
            var peer = remoteInstance as ILiveENet2InterfaceSympholight;
            if (peer == null)
            {
                return null;
            }

            return GetRemoteClient(peer);
        }

        /// <summary>
        /// The explicit implementation forwards to the public method, which returns the concrete
        /// client type to internal callers.
        /// </summary>
        IRemoteControlClient IRemoteInstanceManager.GetRemoteControl(ILiveDevice remoteInstance) => GetRemoteControl(remoteInstance);

        #endregion

        /// <summary>
        /// Finds or creates a remote control client for the specified Sympholight instance.
        /// </summary>
        /// <param name="liveInterface">Identifies the remote Sympholight instance.</param>
        /// <returns>A Sympholight instance's remote control.</returns>
        internal RemoteControlClient GetRemoteClient(ILiveENet2InterfaceSympholight liveInterface)
        {
            // Stays null until a client whose Peer equals the given interface is found; otherwise
            // a new one is made below.
            RemoteControlClient remoteClient = null;
            lock (m_exclusive)
            {
                for (int index = 0; index < m_remoteClients.Count; index++)
                {
                    RemoteControlClient current = m_remoteClients[index];
                    // Entries are matched with == on Peer; when nothing matches, a new client is
                    // created rather than the call failing.
                    if (current.Peer == liveInterface)
                    {
                        remoteClient = current;
                        break;
                    }
                }

                if (remoteClient == null)
                {
                    // Creating under the same lock as the search means two callers for one peer
                    // get the same client, and the three event handlers are attached exactly once
                    // per client.
                    remoteClient = new RemoteControlClient(m_engineInstanceId, liveInterface, m_userAuthorization);
                    remoteClient.LoginFailed += RemoteClient_LoginFailed;
                    remoteClient.LoginSucceeded += RemoteClient_LoginSucceeded;
                    remoteClient.ShareLicenseChanged += RemoteClient_ShareLicenseChanged;

                    m_remoteClients.Add(remoteClient);
                }
            }

            // Returned outside the lock; never null, since a client is either found or created.
            return remoteClient;
        }
        /// <summary>
        /// Disposes of all client connections for the remote Sympholight instance.
        /// </summary>
        /// <param name="liveInterface">Identifies the disconnected Sympholight instance.</param>
        internal void RemoveRemoteInstance(ILiveENet2InterfaceSympholight liveInterface)
        {
            // Holding the lock across both sweeps keeps a concurrent lookup from seeing the peer
            // half removed.
            lock (m_exclusive)
            {
                // Walking backwards lets RemoveAt run inside the loop without skipping the entry
                // that slides into the freed slot.
                for (int index = m_networkClients.Count - 1; index >= 0; index--)
                {
                    var client = m_networkClients[index];
                    if (client.Peer == liveInterface)
                    {
                        m_networkClients.RemoveAt(index);

                        // Each removed session's share license is released before the session is
                        // told so.
                        m_networkInterfaceRegistry.ReleaseShareLicense(client);
                        client.NotifyShareLicenseReleased();
                    }
                }

                for (int index = m_remoteClients.Count - 1; index >= 0; index--)
                {
                    RemoteControlClient current = m_remoteClients[index];
                    if (current.Peer == liveInterface)
                    {
                        m_remoteClients.RemoveAt(index);

                        m_networkInterfaceRegistry.ReleaseShareLicense(current);
                        current.NotifyShareLicenseReleased();

                        // Detaching stops a removed client's later events from being re-raised by
                        // this manager.
                        current.LoginFailed -= RemoteClient_LoginFailed;
                        current.LoginSucceeded -= RemoteClient_LoginSucceeded;
                        current.ShareLicenseChanged -= RemoteClient_ShareLicenseChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Each message type is tested in its own if with no else, so every matching branch runs.
        /// Requests and commands from the peer go to its session and replies go to its client. Both
        /// lookups create the target when none exists yet, so even a reply can create a fresh
        /// client.
        /// </summary>
        internal void HandleIncomingMessage(ILiveENet2InterfaceSympholight liveInterface, IENet2Message message)
        {
            if (message is ENetSympholightChallengeRequest)
            {
                // A challenge request opens the session if needed and makes it send a challenge
                // back.
                GetOrCreateShareLicenseClient(liveInterface).SendChallenge();
            }

            if (message is ENetSympholightChallengeResponse challenge)
            {
                // The peer's answer to a challenge updates the client's subchallenge.
                GetRemoteClient(liveInterface).UpdateSubchallenge(challenge.Challenge);
            }

            if (message is ENetSympholightShareLicenseRequest  licenseRequest)
            {
                GetOrCreateShareLicenseClient(liveInterface).HandleLicenseRequest(licenseRequest);
            }

            if (message is ENetSympholightShareLicenseRefresh licenseRefresh)
            {
                GetOrCreateShareLicenseClient(liveInterface).HandleLicenseRefresh(licenseRefresh);
            }

            if (message is ENetSympholightShareLicenseRelease licenseRelease)
            {
                GetOrCreateShareLicenseClient(liveInterface).HandleLicenseRelease(licenseRelease);
            }

            if (message is ENetSympholightShareLicenseResponse licenseResponse)
            {
                // License grants and refresh answers go to the client that asked for them.
                GetRemoteClient(liveInterface).HandleShareLicenseResponse(licenseResponse);
            }

            if (message is ENetSympholightShareLicenseRefreshResponse refreshResponse)
            {
                GetRemoteClient(liveInterface).HandleShareLicenseRefreshResponse(refreshResponse);
            }

            if (message is ENetSympholightCommandResponse response)
            {
                // Command results reach the client as the command message type plus its status.
                GetRemoteClient(liveInterface).HandleIncomingResult(response.CommandMessageType, response.Status);
            }

            // Restart, update, reset, mute and unload commands are handled by the session, as are
            // the configuration, name and network settings below.
            if (message is ENetSympholightRestartCommand restartCommand)
            {
                GetOrCreateShareLicenseClient(liveInterface).HandleRestartCommand(restartCommand);
            }

            if (message is ENetSympholightTriggerUpdateCommand triggerUpdateCommand)
            {
                GetOrCreateShareLicenseClient(liveInterface).HandleTriggerUpdateCommand(triggerUpdateCommand);
            }
            
            if (message is ENetSympholightResetToDefaultsCommand resetToDefaultsCommand)
            {
                GetOrCreateShareLicenseClient(liveInterface).HandleResetToDefaultsCommand(resetToDefaultsCommand);
            }

            if (message is ENetSympholightMuteCommand muteCommand)
            {
                GetOrCreateShareLicenseClient(liveInterface).HandleMuteCommand(muteCommand);
            }

            if (message is ENetSympholightUnloadShowCommand unloadCommand)
            {
                GetOrCreateShareLicenseClient(liveInterface).HandleUnloadShowCommand(unloadCommand);
            }

            if (message is ENetSympholightSetConfiguration setConfiguration)
            {
                GetOrCreateShareLicenseClient(liveInterface).SetConfiguration(setConfiguration);
            }

            if (message is ENetSympholightSetName setName)
            {
                GetOrCreateShareLicenseClient(liveInterface).SetName(setName);
            }
            if (message is ENetSympholightSetNetwork setNetwork)
            {
                GetOrCreateShareLicenseClient(liveInterface).SetNetwork(setNetwork);
            }
        }

        /// <summary>
        /// Returns a network client for the remote instance.
        /// </summary>
        /// <remarks>Lazily creates a client, when needed.</remarks>
        /// <param name="liveInterface">Identifies the remote instance.</param>
        /// <returns>A client.</returns>
        private RemoteControlSession GetOrCreateShareLicenseClient(ILiveENet2InterfaceSympholight liveInterface)
        {
            RemoteControlSession client = null;

            lock (m_exclusive)
            {
                for (int i = 0; i < m_networkClients.Count; ++i)
                {
                    RemoteControlSession current = m_networkClients[i];
                    if (current.Peer == liveInterface)
                    {
                        client = current;
                        break;
                    }
                }

                if (client == null)
                {
                    // The session takes the concrete DevicesManager; the cast throws
                    // InvalidCastException if the injected manager is of another type.
                    client = new RemoteControlSession(
                        m_configuration,
                        m_engineInstanceId,
                        liveInterface,
                        m_engineCore,
                        (DevicesManager)m_devicesManager,
                        m_platformFeatures,
                        m_pathHelper,
                        m_showFileManager,
                        m_synchronizationTarget,
                        m_userAuthorization);

                    // Added under the lock so later messages from the same peer reuse this session
                    // and its state.
                    m_networkClients.Add(client);
                }
            }

            return client;
        }

        /// <summary>
        /// Re-raises with this manager as sender and the client as value; with no subscribers
        /// nothing happens, and the cast expects the sender to implement IRemoteControlClient.
        /// </summary>
        private void RemoteClient_LoginFailed(object sender, EventArgs e)
        {
            LoginFailed?.Invoke(this, new ValueEventArgs<IRemoteControlClient>((IRemoteControlClient)sender));
        }

        private void RemoteClient_LoginSucceeded(object sender, EventArgs e)
        {
            LoginSucceeded?.Invoke(this, new ValueEventArgs<IRemoteControlClient>((IRemoteControlClient)sender));
        }

        /// <summary>
        /// Share-license changes reach listeners as the client that reported them.
        /// </summary>
        private void RemoteClient_ShareLicenseChanged(object sender, EventArgs e)
        {
            ShareLicenseChanged?.Invoke(this, new ValueEventArgs<IRemoteControlClient>((IRemoteControlClient)sender));
        }
    }
}
