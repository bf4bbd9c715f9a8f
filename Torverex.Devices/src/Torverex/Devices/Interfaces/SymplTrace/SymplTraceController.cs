/*
 * Drives one SymplTrace controller. It owns the connection and the sensor handler, authenticates
 * over the connection and routes incoming messages. The constructor checks the system device type,
 * reads the credentials, creates the connection (which starts connecting at once) and the sensor
 * handler, then wires up their events. Each connect sends a device-info request and starts
 * authentication. The sensor handler and full device access are enabled only after an OK reply to
 * auth or credentials, and are disabled again on disconnect or on a Reauthenticate answer. Sensor
 * messages go to the sensor handler and configuration messages to the device configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Scripting;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.Sympholight.RedisKeyValueStore;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    /// Represents a controller for SymplTrace device.
    /// </summary>
    internal sealed class SymplTraceController : ISymplTraceController
    {
        private readonly ILog _log = LogManager.GetLogger("Log", "SymplTrace");

        /// <summary>
        /// Same object as LiveInterface, kept with its concrete type.
        /// </summary>
        private readonly LiveSymplTraceController _symplTraceLiveInterface;

        private readonly SymplTraceControllerDeviceConfiguration _deviceConfiguration;

        private readonly SymplTraceConnection _connection;

        private readonly SymplTraceSensorHandler _sensorHandler;

        private string _name;

        private string _authUsername;

        private string _authPassword;

        /// <summary>
        /// Last answer from the device. Null means authentication is pending, which keeps
        /// CheckAuthenticate resending every five seconds.
        /// </summary>
        private string _authResponse;

        private bool _isDisposed;



        /// <summary>
        /// Constructs an instance of the class.
        /// </summary>
        /// <param name="device">System device.</param>
        /// <param name="liveInterface">The live interface.</param>
        /// <param name="dateTimeProvider"></param>
        public SymplTraceController(ISystemDevice device, LiveSymplTraceController liveInterface, IDateTimeProvider dateTimeProvider)
        {
            Device = device;
            LiveInterface = liveInterface;
            _symplTraceLiveInterface = liveInterface;
            // The cast throws InvalidCastException if the live device carries a different
            // configuration type.
            _deviceConfiguration = (SymplTraceControllerDeviceConfiguration)liveInterface.DeviceConfiguration;

            // The check runs after the properties are assigned, so a rejected device still leaves
            // them set on the half-built object.
            if ((device == null) || !SymplTraceDeviceTypes.SymplTraceMasterDevices.Contains(device.Type))
                throw new ArgumentException("Live device and system device do not match.", nameof(device));

            _name = _symplTraceLiveInterface.Name;
            // Missing attributes become empty strings, so the credentials are always sent as
            // "user:password" text.
            _authUsername = device.GetAttributeValue(SymplTraceDeviceTypes.AttributeUsername) ?? string.Empty;
            _authPassword = device.GetAttributeValue(SymplTraceDeviceTypes.AttributePassword)?.ConvertToUnsecureString() ?? string.Empty;

            liveInterface.EnsureBusInterfaces();

            // Creating the connection starts its thread, so connecting begins here.
            _connection = new SymplTraceConnection(liveInterface);
            _sensorHandler = new SymplTraceSensorHandler(_connection, _symplTraceLiveInterface, dateTimeProvider);

            // The live device stays unavailable until IsConnectedChanged reports a connection.
            liveInterface.SetAvailable(false, _connection);
            _deviceConfiguration.ParentDevice = _connection;

            liveInterface.DeviceConfiguration.Changed += HandleLiveDeviceConfigurationChanged;
            _connection.IsConnectedChanged += HandleIsConnectedChanged;
            _connection.MessageReceived += HandleMessageReceived;
            // The handler's events are re-raised with this controller as sender.
            _sensorHandler.SensorBusTopologyChanged += (o, args) => SensorBusTopologyChanged?.Invoke(this, args);
            _sensorHandler.SensorDataTransmitted += (o, args) => SensorDataTransmitted?.Invoke(this, args);
            _sensorHandler.TrackingTagDetectionTransmitted += (o, args) => TrackingTagDetectionTransmitted?.Invoke(this, args);
        }

        public void Dispose()
        {
            DoDispose();
        }
        private void DoDispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                // The handler is disposed first and the connection last. Disposing the connection
                // joins its thread for up to one second.
                _sensorHandler.Dispose();
                _deviceConfiguration.ParentDevice = null;
                _symplTraceLiveInterface.SetAvailable(true, null);
                _connection.Dispose();
            }
        }



        #region ISymplTraceController Members

        /// <summary>
        /// Contains the system device.
        /// </summary>
        public ISystemDevice Device { get; }

        /// <summary>
        /// Contains the live interface of the device.
        /// </summary>
        public ILiveDevice LiveInterface { get; }


        /// <summary>
        /// Notifies whenever the SymplTrace sensor topology has changed.
        /// </summary>
        public event EventHandler<ValueEventArgs<IReadOnlyCollection<SensorBoxDeviceInfo>>> SensorBusTopologyChanged;

        /// <summary>
        /// Notifies that one or multiple sensors have updated their data.
        /// </summary>
        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

        /// <summary>
        /// Notifies that a new tracking tag was detected.
        /// </summary>
        public event EventHandler<ValueEventArgs<JObject>> TrackingTagDetectionTransmitted;

        #endregion



        /// <summary>
        /// Call to refresh the device configuration.
        /// </summary>
        public void UpdateFromSystemDevice(IAttributeAccessorBase attribute)
        {
            // Only username and password changes trigger reauthentication; any other attribute is
            // ignored.
            var isCredentialsAttribute = false;

            // Did username change?
            if (attribute.Descriptor == SymplTraceDeviceTypes.AttributeUsername)
            {
                // Casts to StringAttribute and, below, to SecureStringAttribute, and throws if the
                // attribute has another type. Null values become empty strings.
                _authUsername = ((StringAttribute)attribute).Value ?? string.Empty;
                isCredentialsAttribute = true;
            }

            // Did password change?
            if (attribute.Descriptor == SymplTraceDeviceTypes.AttributePassword)
            {
                _authPassword = ((SecureStringAttribute)attribute).Value?.ConvertToUnsecureString() ?? string.Empty;
                isCredentialsAttribute = true;
            }

            if (isCredentialsAttribute)
            {
                // Remove auth response and reauth
                _authResponse = null;
                _sensorHandler.SetAvailable(false);
                CheckAuthenticate();
            }
        }


        /// <summary>
        /// Sets the overall LED light brightness of the master LED.
        /// </summary>
        /// <param name="value">The brightness [value 0.0 - 100.0].</param>
        public void SetLightValue(double value)
        {
            // Out-of-range values are clamped, so -5 becomes 0 and 150 becomes 100. NaN fails both
            // comparisons and is sent unchanged.
            if (value < 0.0)
                value = 0.0;
            if (value > 100)
                value = 100;

            var jsonPayload = new JObject
            {
                ["value"] = value,
            };
            _connection.SendMessage(SymplTraceMessageType.SetLightValue, jsonPayload);
        }

        /// <summary>
        /// Sets the master relay state.
        /// </summary>
        /// <param name="state">Relay state</param>
        public void SetRelayState(RelayState state)
        {
            var jsonPayload = new JObject
            {
                ["value"] = (state == RelayState.Open) ? "open" : "close",
            };
            _connection.SendMessage(SymplTraceMessageType.SetRelayState, jsonPayload);
        }



        /// <summary>
        /// Updates sensor data for all attached sensors.
        /// </summary>
        public void UpdateAllSensorData()
        {
            _sensorHandler.UpdateAllSensorData();
        }

        /// <summary>
        /// Restarts the device.
        /// </summary>
        public void RestartDevice()
        {
            // The device's RestartDeviceResponse makes HandleMessageReceived force a reconnect;
            // ResetConfigResponse below does the same.
            _connection.SendMessage(SymplTraceMessageType.RestartDeviceRequest);
        }

        /// <summary>
        /// Resets the device configuration to defaults.
        /// </summary>
        public void ResetToDefaults()
        {
            _connection.SendMessage(SymplTraceMessageType.ResetConfigRequest);
        }

        /// <summary>
        /// Refresh the sensor bus topology.
        /// </summary>
        public void RefreshSensorBusTopology()
        {
            _sensorHandler.RefreshSensorBusTopology();
        }



        private void HandleLiveDeviceConfigurationChanged(object sender, ValueEventArgs<PropertyDescriptorBase> e)
        {
            // Did name change?
            if (e.Value == _symplTraceLiveInterface.DeviceConfiguration.NameProperty)
            {
                var name = _symplTraceLiveInterface.Name;
                // The old name is passed along with the new one, then stored so that the next
                // change reports the correct old name.
                _symplTraceLiveInterface.NotifyNameChange(_name, name);
                _name = name;
            }
        }

        private void HandleIsConnectedChanged(object sender, ValueEventArgs<bool> e)
        {
            var connection = (SymplTraceConnection)sender;
            // Availability follows the connection's current IsConnected value rather than the
            // value carried by the event.
            _symplTraceLiveInterface.SetAvailable(connection.IsConnected, connection);

            if (e.Value)
            {
                // Did connect
                connection.SendMessage(SymplTraceMessageType.DeviceInfoRequest);
                CheckAuthenticate();
            }
            else
            {
                // Did disconnect
                _authResponse = null;
                _sensorHandler.SetAvailable(false);
                _deviceConfiguration.HasFullAccessToDevice = false;
            }
        }


        /// <summary>
        /// Executes an authentication sequence with the device.
        /// </summary>
        private void CheckAuthenticate()
        {
            var connection = _connection;

            // Nothing is sent once a response is stored. Messages sent while disconnected are
            // dropped by SendMessage, but the retry keeps running.
            if (!_isDisposed && (connection != null) && (_authResponse == null))
            {
                connection.SendMessage(SymplTraceMessageType.AuthRequest, new JObject
                {
                    ["credentials"] = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_authUsername}:{_authPassword}"))
                });

                // Each send schedules another check five seconds later, so retries continue until
                // a reply stores a response or the controller is disposed. Every call that sends
                // starts its own retry chain.
                Task.Run(async () =>
                {
                    await Task.Delay(5000);

                    CheckAuthenticate();
                });
            }
        }

        private void HandleMessageReceived(object sender, SymplTraceMessageReceivedEventArgs e)
        {
            var connection = (SymplTraceConnection)sender;

            // Runs on the connection's network thread. Message types not listed here are ignored.
            switch (e.MessageType)
            {
                case SymplTraceMessageType.PingRequest:
                    connection.SendMessage(SymplTraceMessageType.PingResponse);
                    break;

                case SymplTraceMessageType.ButtonPressedNotify:
                    _symplTraceLiveInterface.NotifyFromDevice();
                    break;

                case SymplTraceMessageType.AuthResponse:
                    // A missing "authResponse" field leaves the response null, so the retry chain
                    // keeps sending. Any other string stops the retries.
                    _authResponse = e.Payload?["authResponse"]?.Value<string>();

                    switch (_authResponse)
                    {
                        // NotInitialized is stored as the response, which stops the auth retries
                        // while the credentials request is pending.
                        case @"NotInitialized":
                            // Device has no network credentials - set them
                            connection.SendMessage(SymplTraceMessageType.SetCredentialsRequest, new JObject
                            {
                                ["credentials"] = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_authUsername}:{_authPassword}"))
                            });
                            break;

                        case @"OK":
                            _sensorHandler.SetAvailable(true);
                            _deviceConfiguration.HasFullAccessToDevice = true;
                            break;

                        // The response is cleared first so that CheckAuthenticate sends again.
                        case @"Reauthenticate":
                            _authResponse = null;
                            _sensorHandler.SetAvailable(false);
                            _deviceConfiguration.HasFullAccessToDevice = false;
                            CheckAuthenticate();
                            break;
                    }
                    break;

                case SymplTraceMessageType.SetCredentialsResponse:
                    // Anything other than "OK", including a missing field, revokes access and
                    // restarts authentication.
                    switch (e.Payload?["result"]?.Value<string>())
                    {
                        case @"OK":
                            _authResponse = @"OK";
                            _sensorHandler.SetAvailable(true);
                            _deviceConfiguration.HasFullAccessToDevice = true;
                        break;

                        default:
                            _authResponse = null;
                            _sensorHandler.SetAvailable(false);
                            _deviceConfiguration.HasFullAccessToDevice = false;
                            CheckAuthenticate();
                            break;
                    }
                    break;

                case SymplTraceMessageType.TrackingTagFoundNotify:
                case SymplTraceMessageType.SensorValueUpdateNotify:
                case SymplTraceMessageType.SensorDescUpdateNotify:
                case SymplTraceMessageType.CurrentSensorDataResponse:
                case SymplTraceMessageType.GetSensorDescResponse:
                    // Forward to sensor box handler
                    _sensorHandler.HandleSensorMessage(e.MessageType, e.Payload);
                    break;

                case SymplTraceMessageType.ConfigUpdateNotify:
                case SymplTraceMessageType.DeviceInfoResponse:
                case SymplTraceMessageType.GetConfigResponse:
                case SymplTraceMessageType.SetConfigResponse:
                    // Forward to configuration
                    _deviceConfiguration.HandleDeviceMessage(e.MessageType, e.Payload);
                    break;

                case SymplTraceMessageType.ResetConfigResponse:
                    _log.Info($"SymplTrace device {_symplTraceLiveInterface.Identifier} has been reset to defaults.");
                    // After a reset or a restart, the connection drops and reconnects, and
                    // reconnecting runs authentication again.
                    connection.TriggerReconnect();
                    break;

                case SymplTraceMessageType.RestartDeviceResponse:
                    _log.Info($"SymplTrace device {_symplTraceLiveInterface.Identifier} is being restarted.");
                    connection.TriggerReconnect();
                    break;
            }
        }
    }
}
