/*
 * Connects a SymplTrace controller device to its protocol link and ModBus client, and keeps a
 * login state machine running over that link. The constructor builds the protocol and client,
 * attaches the protocol to the live device and subscribes to their events. Incoming protocol
 * messages drive login, reboot on link trouble, or routing to the client or the device
 * configuration. Client events are re-raised as this interface's own events. Dispose detaches the
 * protocol and disposes the client and protocol, once only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json.Linq;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    /// Created per controller device; must be disposed to release the client and protocol and
    /// detach the protocol from the live device.
    /// </summary>
    internal sealed class SymplTraceControllerInterface : ISymplTraceController, IFunctionalInterface, IDisposable
    {
        #region Fields

        /// <summary>
        /// Logger named after the declaring type, resolved once through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(
            System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Same object as _liveInterface, kept under its concrete type for controller-specific
        /// calls.
        /// </summary>
        private readonly SymplTraceControllerLiveDevice _deviceInterface;
        private readonly SymplTraceControllerDeviceConfiguration _config;
        
        private readonly SymplTraceProtocol _protocol;
        private readonly SymplTraceModBusClient _client;

        /// <summary>
        /// Last known device name, passed as the old name when a rename is reported.
        /// </summary>
        private string _deviceName;
        private string _username;
        private string _password;
        /// <summary>
        /// Login state from the controller's last status: null means not logged in and lets
        /// AttemptToLogIn send a login; "logged-in" or "restricted" stop further attempts.
        /// </summary>
        private string _lightControlLevel;
        /// <summary>
        /// Set before any teardown step so pending delayed login retries stop at their next check.
        /// </summary>
        private bool _isDisposed;

        private readonly ISystemDevice _device;
        private readonly LiveDevice _liveInterface;

        #endregion


        #region Create and Destroy Methods

        /// <summary>
        /// Initialize the interface class for communicating with the specified SymplTrace Controller device.
        /// </summary>
        /// <param name="device">The SymplTrace Controller device configuration to control.</param>
        /// <param name="deviceInterface">The controller device own interface.</param>
        /// <param name="systemTimeProvider">System time provider to help calculate local time for DateTime values.</param>
        public SymplTraceControllerInterface(
            ISystemDevice device, SymplTraceControllerLiveDevice deviceInterface,
            IDateTimeProvider systemTimeProvider)
        {
            _device = device;
            _liveInterface = deviceInterface;
            _deviceInterface = deviceInterface;
            _config = (SymplTraceControllerDeviceConfiguration)deviceInterface.DeviceConfiguration;

            // Throws ArgumentException when device is null or its type is not a SymplTrace master
            // type.
            if (device == null || !SymplTraceDeviceTypes.SymplTraceMasterDevices.Contains(device.Type))
            {
                throw new ArgumentException("Not a SymplTrace controller device.", nameof(device));
            }
            _deviceName = _deviceInterface.Name;
            _username = device.GetAttributeValue<string>(SymplTraceDeviceTypes.AttributeUsername) ?? string.Empty;
            // A missing password attribute becomes an empty string, so the login payload is always
            // built.
            _password = device.GetAttributeValue<SecureString>(SymplTraceDeviceTypes.AttributePassword)?
                .ConvertToUnsecureString() ?? string.Empty;

            deviceInterface.UpdateLiveStatus();

            // The client wraps the protocol, so the protocol must exist first; the protocol starts
            // as attached but not connected.
            _protocol = new SymplTraceProtocol(deviceInterface);
            _client = new SymplTraceModBusClient(_protocol, _deviceInterface, systemTimeProvider);
            deviceInterface.ConnectProtocol(false,_protocol);
            _config.CoreProtocol = _protocol;
            
            // Handlers are attached last, after the protocol is stored in the configuration.
            _deviceInterface.DeviceConfiguration.Changed += OnPropertyChanged;
            _protocol.LinkStatusChange += OnLinkStatusChange;
            _protocol.Data += OnProtocolData;
            _client.SensorData += OnClientSensorData;
            _client.PluginTransmitted += OnClientPluginTransmitted;
            _client.StatusMessageTransmitted += OnClientStatusMessageTransmitted;
        }

        public void Dispose()
        {
            Disposing();
        }

        private void Disposing()
        {
            // Repeat calls do nothing once the flag is set.
            if (!_isDisposed)
            {
                _isDisposed = true;
                _deviceInterface.DeviceConfiguration.Changed -= OnPropertyChanged;
                _client.Dispose();

                // The client is disposed before the protocol is detached and disposed.
                _config.CoreProtocol = null;
                _deviceInterface.ConnectProtocol(false, null);
                _protocol.Dispose();
            }
        }

        #endregion


        #region Public Properties

        public ISystemDevice Device { get { return _device; } }
        public LiveDevice LiveInterface { get { return _liveInterface; } }

        #endregion
        
        
        #region Public Events

        /// <summary>
        /// Raised with this interface as sender, relaying the client's BMS value batches unchanged.
        /// </summary>
        public event EventHandler<ValueEventArgs<IReadOnlyCollection<BmsValue>>> CoreSensorDataTransmitted;

        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

        /// <summary>
        /// Carries the JObject from the client's status message event.
        /// </summary>
        public event EventHandler<ValueEventArgs<JObject>> TrackingTagDetectionTransmitted;

        #endregion
        
        
        #region Public Methods

        /// <summary>
        /// Handles a username or password attribute change by storing the new value and forcing a
        /// fresh login with it.
        /// </summary>
        public void OnLinkAttributeChange(AttributeAccessorBase value)
        {
            bool hasChanged = false;
            if (value.Descriptor == SymplTraceDeviceTypes.AttributeUsername)
            {
                _username = ((StringAccessor)value).Value ?? string.Empty;
                hasChanged = true;  // Reconnect so moot testing if values changed.
            }
            if (value.Descriptor == SymplTraceDeviceTypes.AttributePassword)
            {
                _password = ((SecureStringAccessor)value).Value?.ConvertToUnsecureString() ?? string.Empty;
                hasChanged = true;  // PW hack can't be tested. Won't check changed.
            }

            // Clearing the login state first is what lets AttemptToLogIn send again; tag reporting
            // stays off until the controller reports restricted access.
            if (hasChanged)
            {
                _lightControlLevel = null;
                _client.RequestTrackingTagReporting(false);
                AttemptToLogIn();
            }
        }

        /// <summary>
        /// Clamps the level to the range 0 to 100 before sending, so 150 is sent as 100 and -5 as
        /// 0.
        /// </summary>
        public void SetLightValue(double value)
        {
            if (value < 0)
            {
                value = 0;
            }
            if (value > 100)
            {
                value = 100;
            }
            _protocol.SendMessage(SymplTraceMessageType.SetLight, 
                new JObject { ["value"] = value });
        }

        /// <summary>
        /// Only RelayState.Off maps to "off"; every other value is sent as "on".
        /// </summary>
        public void SetRelayState(RelayState state)
        {
            _protocol.SendMessage(SymplTraceMessageType.SetRelay, new JObject
            {
                ["value"] = (state == RelayState.Off ? "off" : "on")
            });
        }

        public void UpdateAllSensorData()
        {
            _client.UpdateAllSensorData();
        }

        public void RestartDevice()
        {
            _protocol.SendMessage(SymplTraceMessageType.RestartDevice);
        }

        public void ResetToDefaults()
        {
            _protocol.SendMessage(SymplTraceMessageType.ResetToDefaults);
        }

        public void NotifyNetworkAddressChanged()
        {
            _client.NotifyNetworkAddressChanged();
        }

        #endregion
        
        
        #region Interface Event Handlers

        /// <summary>
        /// When the configuration's name property changes, reports the old and new names to the
        /// live device and keeps the new one for the next rename.
        /// </summary>
        private void OnPropertyChanged(object sender, ValueEventArgs<PropertyDescriptorBase> e)
        {
            if (e.Value == _deviceInterface.DeviceConfiguration.NameProperty)
            {
                string deviceName = _deviceInterface.Name;
                _deviceInterface.OnChildNameChanged(_deviceName, deviceName);
                _deviceName = deviceName;
            }
        }
        
        /// <summary>
        /// Mirrors the link state onto the live device, then starts or resets the login cycle.
        /// </summary>
        private void OnLinkStatusChange(object sender, ValueEventArgs<bool> e)
        {
            SymplTraceProtocol connectionStatus = (SymplTraceProtocol)sender;
            _deviceInterface.ConnectProtocol(connectionStatus.IsConnected, connectionStatus);
            // On link up, node info is requested and a login attempt begins.
            if (e.Value)
            {
                connectionStatus.SendMessage(SymplTraceMessageType.NodeInfoPluginRequest);
                AttemptToLogIn();
            }
            else
            {
                // On link down, all login-derived state is cleared so the next link up starts a
                // new login.
                _lightControlLevel = null;
                _client.RequestTrackingTagReporting(false);
                _config.HasFullAccessToDevice = false;
            }
        }

        /// <summary>
        /// Sends a login whose password field is Base64 of UTF-8 "username:password", e.g. user "u"
        /// and password "p" encode "u:p". It then schedules itself again after 5 seconds.
        /// </summary>
        private void AttemptToLogIn()
        {
            SymplTraceProtocol connectionStatus = _protocol;
            // Sends nothing once disposed or once a login status has been stored, which ends the
            // retry chain.
            if (!_isDisposed && connectionStatus != null && _lightControlLevel == null)
            {
                // Always log in and out, even if device thinks the interface is already logged in. This way
                // the interface doesn't need state info saved to disk and can resume after a process stops.
                connectionStatus.SendMessage(SymplTraceMessageType.LogInUser, new JObject
                {
                    ["password"] = Convert.ToBase64String(
                        Encoding.UTF8.GetBytes($"{_username}:{_password}"))
                });
                // Fire-and-forget retry: each call schedules one more check, so while no status
                // arrives a login is resent about every 5 seconds.
                Task.Run(async () =>
                {
                    // Check that logged-in happened and not restricted account, or caused a disconnect,
                    // after 5 seconds. Don't send repeat logins.
                    await Task.Delay(5000);
                    AttemptToLogIn();
                });
            }
        }

        /// <summary>
        /// Routes each incoming controller message by type; any type not listed here is ignored.
        /// </summary>
        private void OnProtocolData(object sender, SymplTraceMessageEventArgs e)
        {
            SymplTraceProtocol client = (SymplTraceProtocol)sender;
            switch (e.MessageType)
            {
                case SymplTraceMessageType.PingRequest:
                    // A ping request is answered by sending a ping reply back.
                    client.SendMessage(SymplTraceMessageType.PingReply);
                    break;
                // Asks the live device to unregister its address.
                case SymplTraceMessageType.UnregisteredLogging:
                    _deviceInterface.UnregisterAddress();
                    break;
                case SymplTraceMessageType.LoginStatus:
                    // A missing payload or status field stores null, leaving the login open to
                    // retry.
                    _lightControlLevel = e.Payload?["status"]?.Value<string>();
                    switch (_lightControlLevel)
                    {
                        // After login succeeds, the same credentials are sent as a password
                        // change; the reply arrives as ChangeUserPasswordStatus.
                        case "logged-in":
                            client.SendMessage(SymplTraceMessageType.ChangeUserPassword, new JObject
                            {
                                ["password"] = Convert.ToBase64String(
                                    Encoding.UTF8.GetBytes(_username + ':' + _password))
                            });
                            break;
                        // Restricted access enables tag reporting and marks full device access in
                        // the configuration.
                        case "restricted": // Use until info changed
                            _client.RequestTrackingTagReporting(true);
                            _config.HasFullAccessToDevice = true;
                            break;
                        // Clears the state and retries at once, which also starts a new 5-second
                        // retry chain.
                        case "logged-out":   // Controller generally logs out before this happens, must retry.
                            _lightControlLevel = null;
                            _client.RequestTrackingTagReporting(false);
                            _config.HasFullAccessToDevice = false;
                            AttemptToLogIn();
                            break;
                    }
                    break;
                // Only a "restricted" result is kept; any other result, or none, resets the state
                // and logs in again.
                case SymplTraceMessageType.ChangeUserPasswordStatus:
                    if (e.Payload?["result"]?.Value<string>() == "restricted")
                    {
                        _lightControlLevel = "restricted";
                        _client.RequestTrackingTagReporting(true);
                        _config.HasFullAccessToDevice = true;
                    }
                    else
                    {
                        _lightControlLevel = null;
                        _client.RequestTrackingTagReporting(false);
                        _config.HasFullAccessToDevice = false;
                        AttemptToLogIn();
                    }
                    break;
                // These reports go to the ModBus client, which may raise its plugin or sensor data
                // events.
                case SymplTraceMessageType.EmberStatusReport:
                case SymplTraceMessageType.UserInfo:
                case SymplTraceMessageType.PanicInfo:
                case SymplTraceMessageType.TrackingTagReport:
                case SymplTraceMessageType.SensorReport:
                    _client.SendPluginMessage(e.MessageType, e.Payload);
                    break;
                // These reports are handed to the device configuration rather than the client.
                case SymplTraceMessageType.CorePluginStatusReport:
                case SymplTraceMessageType.StatusReport:
                case SymplTraceMessageType.DeviceConfigReport:
                case SymplTraceMessageType.ResetToDefaultsComplete:
                    _config.TransmitMessage(e.MessageType, e.Payload);
                    break;
                
                // Log events, but also take actions on flapping to re-establish a good link.
                case SymplTraceMessageType.LinkFlapping:
                    // Flapping and link trouble are both logged at info level and answered by
                    // restarting the controller.
                    Log.Info($"SymplTrace controller {_deviceInterface.Identifier} is experiencing frequent link changes: Rebooting the controller to reestablish communications.");
                    client.RestartController();
                    break;
                case SymplTraceMessageType.LinkTroubleshooting:
                    Log.Info($"SymplTrace controller {_deviceInterface.Identifier} is experiencing link trouble: Rebooting the controller to reestablish communications.");
                    client.RestartController();
                    break;
            }
        }
        
        
        #endregion
        
        
        #region Controller Event Handlers

        /// <summary>
        /// The three handlers below re-raise client events with this interface as sender and the
        /// same arguments, doing nothing when no one is subscribed.
        /// </summary>
        private void OnClientSensorData(object sender, ValueEventArgs<IReadOnlyCollection<BmsValue>> e)
        {
            CoreSensorDataTransmitted?.Invoke(this, e);
        }
        
        private void OnClientPluginTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
        {
            SensorDataTransmitted?.Invoke(this, e);
        }

        private void OnClientStatusMessageTransmitted(object sender, ValueEventArgs<JObject> e)
        {
            TrackingTagDetectionTransmitted?.Invoke(this, e);
        }
        
        #endregion
    }
}
