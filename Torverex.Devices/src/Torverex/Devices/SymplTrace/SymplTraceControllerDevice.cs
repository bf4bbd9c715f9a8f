/*
 * Bridges a controller device to its MQTT link: the constructor checks the configured device type,
 * builds an MqttManager and a DeviceSensorManager on top of it, and subscribes to their events.
 * Incoming messages are dispatched by type: some are answered directly, some go to the sensor
 * manager or the configuration object, and some drive a login state held in _assignedAccessLevel.
 * Logins send Base64-encoded credentials and retry on a five-second timer while no access level is
 * assigned. Public commands go out as MQTT messages, and sensor-manager events are re-raised with
 * this object as the sender.
 */
using Autofac;
using Torverex.Base.Utils;
using Torverex.Contracts;
using Torverex.Contracts.Common;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Events;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceConfiguration = Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice;

namespace Torverex.Devices.SymplTrace
{
    partial class SymplTraceControllerDevice
    {
        internal sealed class SymplTraceControllerDeviceImplementation : ISymplTraceController
        {
            private readonly ILog _logger = LogManager.GetLogger(typeof(SymplTraceControllerDeviceImplementation));

            private readonly SymplTraceControllerDevice _device;
            /// <summary>
            /// The same object as the device's DeviceConfiguration, cast to the controller type; it
            /// receives the MQTT manager, the full-access flag and some incoming messages.
            /// </summary>
            private readonly SymplTraceControllerDeviceConfiguration _deviceController;
            private readonly MqttManager _mqttManager;
            private readonly DeviceSensorManager _deviceSensorManager;

            /// <summary>
            /// Keeps the previous name so DeviceConfigurationChanged can pass both the old and the
            /// new name.
            /// </summary>
            private string _deviceName;
            /// <summary>
            /// Username and password are never null: a missing attribute or value is replaced by an
            /// empty string.
            /// </summary>
            private string _username;
            private string _password;
            /// <summary>
            /// Null means not logged in. PerformDeviceLogin does nothing while this is non-null, so
            /// every path that forces a new login clears it first.
            /// </summary>
            private string _assignedAccessLevel;

            private bool _disposed;

            /// <summary>
            /// A 0/1 flag changed only through Interlocked, so at most one delayed retry is queued
            /// at a time.
            /// </summary>
            private int _loginRetryPending;

            private readonly DeviceConfiguration _config;
            private readonly ILiveDevice _liveDevice;

            public event EventHandler<ValueEventArgs<IReadOnlyCollection<ActiveAECDetectors>>> ActiveAECPollDataReceived;

            public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

            public event EventHandler<ValueEventArgs<JObject>> TrackingTagDetectionTransmitted;

            public DeviceConfiguration Device => _config;

            public ILiveDevice LiveInterface => _liveDevice;

            public SymplTraceControllerDeviceImplementation(DeviceConfiguration config, SymplTraceControllerDevice device, IDateTimeProvider dateTimeProvider)
            {
                _config = config;
                _liveDevice = device;
                _device = device;
                _deviceController = (SymplTraceControllerDeviceConfiguration)device.DeviceConfiguration;

                // Rejects a null configuration or any type outside the master-device set. The
                // fields assigned above are set before this check runs.
                if (config == null || !SymplTraceDeviceTypes.SymplTraceMasterDevices.Contains(config.Type))
                {
                    throw new ArgumentException(Resources.Exceptions.SymplTraceSystemDeviceTypeMisMatch, "device");
                }

                _deviceName = _device.Name;
                _username = _config.GetAttributeValue(SymplTraceDeviceTypes.AttributeUsername) ?? string.Empty;
                _password = _config.GetAttributeValue(SymplTraceDeviceTypes.AttributePassword)?.ConvertToUnsecureString() ?? string.Empty;

                // The connection is initialised before the manager is created. The device is then
                // told the new manager is not yet connected; later status changes arrive through
                // ConnectionStatusChanged.
                device.InitializeMqttConnection();

                _mqttManager = new MqttManager(device);
                _deviceSensorManager = new DeviceSensorManager(_mqttManager, _device, dateTimeProvider);

                device.UpdateMqttConnection(false, _mqttManager);

                _deviceController.MqttManager = _mqttManager;

                device.DeviceConfiguration.Changed += DeviceConfigurationChanged;
                _mqttManager.ConnectionStatusChanged += MqttManager_ConnectionStatusChanged;
                _mqttManager.CommunicationReceived += MqttManager_CommunicationReceived;
                _deviceSensorManager.ActiveAECPollDataReceived += _deviceSensorManager_ActiveAECPollDataReceived;
                _deviceSensorManager.SensorDataTransmitted += _deviceSensorManager_SensorDataTransmitted;
                _deviceSensorManager.TrackingTagDetectionTransmitted += _deviceSensorManager_TrackingTagDetectionTransmitted;
            }

            public void Dispose()
            {
                InternalDispose();
            }

            private void InternalDispose()
            {
                // Repeated Dispose calls return here. Setting the flag first also makes any
                // pending delayed login stop at its guard.
                if (_disposed)
                {
                    return;
                }

                _disposed = true;

                // Teardown runs in this order: the sensor manager first, then the configuration's
                // reference and the device's connection record are cleared, and the MQTT manager
                // itself is disposed last.
                _deviceSensorManager.Dispose();

                _deviceController.MqttManager = null;

                _device.UpdateMqttConnection(false, null);

                _mqttManager.Dispose();
            }

            public void OnAttributeChanged(IAttributeAccessorBase accessor)
            {
                var credentialsChanged = false;

                // Assumes the username accessor is a StringAttributeAccessor and the password
                // accessor a SecureStringAttributeAccessor; a different accessor type would make
                // the cast throw.
                if (accessor.Descriptor == SymplTraceDeviceTypes.AttributeUsername)
                {
                    _username = ((StringAttributeAccessor)accessor).Value ?? string.Empty;
                    credentialsChanged = true;
                }

                if (accessor.Descriptor == SymplTraceDeviceTypes.AttributePassword)
                {
                    _password = ((SecureStringAttributeAccessor)accessor).Value?.ConvertToUnsecureString() ?? string.Empty;
                    credentialsChanged = true;
                }

                if (credentialsChanged)
                {
                    // Clearing the level is what lets PerformDeviceLogin send the new credentials;
                    // otherwise a logged-in state would make it return immediately.
                    _assignedAccessLevel = null;

                    _deviceSensorManager.UpdateConnectionState(false);

                    PerformDeviceLogin();
                }
            }

            public void SetLightValue(double value)
            {
                // Clamps to the 0–100 range, so -5 is sent as 0, 150 as 100 and 42.5 unchanged.
                if (value < 0d)
                {
                    value = 0d;
                }

                if (value > 100d)
                {
                    value = 100d;
                }

                _mqttManager.SendMessage(MqttMessageType.SetLightLevel, new JObject { { JsonToKnowProperty.Value, value } });
            }

            public void SetRelayState(RelayState state)
            {
                // Only the default RelayState value maps to Off; every other value is sent as On.
                _mqttManager.SendMessage(MqttMessageType.SetRelay, new JObject { { JsonToKnowProperty.Value, state == default(RelayState) ? RelayStateValues.Off : RelayStateValues.On } });
            }

            public void UpdateAllSensorData()
            {
                _deviceSensorManager.UpdateAllSensorData();
            }

            public void RestartDevice()
            {
                _mqttManager.SendMessage(MqttMessageType.Restart, null);
            }

            public void ResetToDefaults()
            {
                _mqttManager.SendMessage(MqttMessageType.Defaults, null);
            }

            public void PollActiveAEC()
            {
                _deviceSensorManager.PollActiveAEC();
            }

            private void DeviceConfigurationChanged(object sender, ValueEventArgs<PropertyDescriptorBase> e)
            {
                // Only name changes are handled; any other changed property is ignored.
                if (e.Value == _device.DeviceConfiguration.NameProperty)
                {
                    var deviceName = _device.Name;

                    _device.UpdateDeviceName(_deviceName, deviceName);

                    _deviceName = deviceName;
                }
            }

            private void MqttManager_ConnectionStatusChanged(object sender, ValueEventArgs<bool> e)
            {
                var manager = (MqttManager)sender;
                // The device is updated from manager.IsConnected rather than from the event value.
                _device.UpdateMqttConnection(manager.IsConnected, manager);

                if (e.Value)
                {
                    // On connect, a Connect message is sent before the credentials. On disconnect,
                    // the access level is cleared so the next connection logs in again.
                    manager.SendMessage(MqttMessageType.Connect, null);

                    PerformDeviceLogin();
                }
                else
                {
                    _assignedAccessLevel = null;

                    _deviceSensorManager.UpdateConnectionState(false);

                    _deviceController.HasFullAccessToDevice = false;
                }
            }

            private void PerformDeviceLogin()
            {
                // Works on a local copy of the manager, so the null check and the send use the
                // same reference.
                var mqttManager = _mqttManager;

                if (_disposed || mqttManager == null || _assignedAccessLevel != null)
                {
                    return;
                }

                // The payload is Base64 of the UTF-8 text "username:password"; for example "a" and
                // "b" give "a:b", which is sent as "YTpi".
                mqttManager.SendMessage(MqttMessageType.SubmitCredentials, new JObject { { JsonToKnowProperty.Data, Convert.ToBase64String(Encoding.UTF8.GetBytes(_username + ":" + _password)) } });

                // Schedules a re-check 5 seconds later unless one is already pending. If no accepted reply has arrived by then,
                // credentials are sent again, so this repeats every 5 seconds until granted,
                // disposed or connected with an access level.
                if (Interlocked.Exchange(ref _loginRetryPending, 1) == 0)
                {
                    Task.Run(DelayedDeviceLogin);
                }
            }

            private async Task DelayedDeviceLogin()
            {
                await Task.Delay(5000);
                // The flag is reset before the retry so that the call to PerformDeviceLogin can
                // queue the next delay if login is still pending.
                Interlocked.Exchange(ref _loginRetryPending, 0);
                PerformDeviceLogin();
            }

            private void MqttManager_CommunicationReceived(object sender, CommunicationReceivedEventArgs e)
            {
                var mqttManager = (MqttManager)sender;
                var messageType = e.MessageType;

                switch (messageType)
                {
                    case MqttMessageType.PingRequest:
                        // Ping requests are answered directly with a PingResponse and an empty
                        // payload.
                        mqttManager.SendMessage(MqttMessageType.PingResponse, null);
                        break;

                    case MqttMessageType.Disconnect:
                        _device.HandleDisconnect();
                        break;

                    case MqttMessageType.ConnectFeedback:
                        {
                            // A missing payload or AccessLevel property yields null, which matches
                            // no case below, so the state stays logged out and the timed retries
                            // continue.
                            _assignedAccessLevel = e.Payload?[JsonToKnowProperty.AccessLevel]?.Value<string>();

                            switch (_assignedAccessLevel)
                            {
                                case DeviceAccessLevelNames.ReadOnly:
                                    // A read-only grant keeps that level and sends the same
                                    // encoded credentials as a group subscription. Because the
                                    // level is non-null, later login retries stop.
                                    mqttManager.SendMessage(MqttMessageType.SubscribeGroup, new JObject { { JsonToKnowProperty.Data, Convert.ToBase64String(Encoding.UTF8.GetBytes(_username + ":" + _password)) } });
                                    break;

                                case DeviceAccessLevelNames.FullAccess:
                                    _deviceSensorManager.UpdateConnectionState(true);

                                    _deviceController.HasFullAccessToDevice = true;
                                    break;

                                case DeviceAccessLevelNames.Denied:
                                    // On a denial, the connection is marked down and credentials
                                    // are resent at once. A retry already queued is not duplicated
                                    // because of the pending flag.
                                    _assignedAccessLevel = null;

                                    _deviceSensorManager.UpdateConnectionState(false);

                                    _deviceController.HasFullAccessToDevice = false;
                                    PerformDeviceLogin();
                                    break;
                            }
                            break;
                        }

                    case MqttMessageType.DeviceLogin:
                        {
                            // Reads the Status property, not AccessLevel. Any value other than
                            // full access, including a missing one, is treated as a failed login
                            // and retried.
                            var accessLevel = e.Payload?[JsonToKnowProperty.Status]?.Value<string>();

                            if (accessLevel == DeviceAccessLevelNames.FullAccess)
                            {
                                _assignedAccessLevel = DeviceAccessLevelNames.FullAccess;

                                _deviceSensorManager.UpdateConnectionState(true);

                                _deviceController.HasFullAccessToDevice = true;
                            }
                            else
                            {
                                _assignedAccessLevel = null;

                                _deviceSensorManager.UpdateConnectionState(false);

                                _deviceController.HasFullAccessToDevice = false;
                                PerformDeviceLogin();
                            }
                            break;
                        }

                    case MqttMessageType.SubmitCredentialsFeedback:
                    case MqttMessageType.GroupSubscription:
                    case MqttMessageType.SetGroupAccessFeedback:
                    case MqttMessageType.DebugLevelFeedback:
                    case MqttMessageType.ActiveAECPollData:
                        // These message types are passed to the sensor manager unchanged with
                        // their payload.
                        _deviceSensorManager.ProcessCommunication(e.MessageType, e.Payload);
                        break;

                    case MqttMessageType.SystemData:
                    case MqttMessageType.SensorData:
                    case MqttMessageType.SessionData:
                    case MqttMessageType.LightLevel:
                        // These data message types are handled by the configuration object
                        // instead.
                        _deviceController.ProcessCommunication(e.MessageType, e.Payload);
                        break;

                    case MqttMessageType.RestartFeedback:
                        _logger.Info("The device " + _device.Identifier + " has received a restart request. The device is expected to reboot to complete the request.");
                        // After a restart or reset is acknowledged, the MQTT link is closed from
                        // this side because the device is expected to reboot. Message types not
                        // listed in this switch are ignored.
                        mqttManager.Disconnect();
                        break;

                    case MqttMessageType.DefaultsFeedback:
                        _logger.Info("The device " + _device.Identifier + " has received a reset to its defaults. The device is expected to reboot to complete the request.");
                        mqttManager.Disconnect();
                        break;
                }
            }

            private void _deviceSensorManager_ActiveAECPollDataReceived(object sender, ValueEventArgs<IReadOnlyCollection<ActiveAECDetectors>> e)
            {
                // Each sensor-manager event is re-raised with this object as the sender and the
                // same argument object; nothing is raised when no handler is attached.
                ActiveAECPollDataReceived?.Invoke(this, e);
            }

            private void _deviceSensorManager_SensorDataTransmitted(object sender, ValueEventArgs<SymplTraceSensorData> e)
            {
                SensorDataTransmitted?.Invoke(this, e);
            }

            private void _deviceSensorManager_TrackingTagDetectionTransmitted(object sender, ValueEventArgs<JObject> e)
            {
                TrackingTagDetectionTransmitted?.Invoke(this, e);
            }
        }
    }
}
