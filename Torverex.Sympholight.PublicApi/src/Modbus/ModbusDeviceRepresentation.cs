/*
 * Extends a Modbus device so that each of its value properties is tied to MQTT and to history
 * recording. As the base class creates a value property, a readable value forwards its changes to
 * an MQTT topic built from the instance name, device identifier and property name, and numeric
 * types also get history. A writable value gets a parser stored in a topic-keyed map. One handler,
 * attached in the constructor, looks up that map for every incoming MQTT message and applies the
 * parsed value with a commit. Dispose detaches the handler and clears the map.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore.Extensions;
using Torverex.DistributedData.NetCore.Mqtt;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Licensing;
using Torverex.Model.Devices.Modbus;

namespace Torverex.Sympholight.PublicApi.Modbus
{
    public sealed class ModbusDeviceRepresentation : ModbusDevice, IDisposable
    {
        private readonly IHistoricalDataAccessor _historicalDataAccessor;
        private readonly IInstanceInformationProvider _instanceInformationProvider;
        private readonly IMqttAccessor _mqttAccessor;
        /// <summary>
        /// Maps an MQTT topic to the action that parses a payload into one writable property.
        /// TryAdd keeps the first action for a topic, and later registrations for the same topic
        /// are ignored. It is filled during property creation and read from the MQTT event handler.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<byte[]>> _mqttSubscriptionUpdates = new ConcurrentDictionary<string, Action<byte[]>>();
        
        public ModbusDeviceRepresentation(
            DistributedRepository owner,
            string type,
            string identifier,
            IMqttAccessor mqttAccessor,
            IHistoricalDataAccessor historicalDataAccessor,
            IInstanceInformationProvider instanceInformationProvider) : base(owner, type, identifier)
        {
            _mqttAccessor = mqttAccessor;
            _historicalDataAccessor = historicalDataAccessor;
            _instanceInformationProvider = instanceInformationProvider;
            // The accessor holds a reference to this instance until Dispose removes the handler.
            _mqttAccessor.ApplicationMessageReceived += HandleMqttMessageReceived;
        }

        public void Dispose()
        {
            _mqttAccessor.ApplicationMessageReceived -= HandleMqttMessageReceived;
            CleanupValueProperties();
        }

        protected override void OnModbusValuePropertyCreated<TObjectType>(
            IDistributedObjectProperty<TObjectType> valueProperty, ModbusValueInformation modbusValueInformation)
        {
            base.OnModbusValuePropertyCreated(valueProperty, modbusValueInformation);

            // One topic serves a property for both outgoing changes and incoming writes.
            var topic = GetMqttTopic(valueProperty);

            if (modbusValueInformation.IsReadable)
            {
                // Setup MQTT publishing for changes in this value
                valueProperty.ForwardChangesToMqtt(_mqttAccessor,
                    LicensableFeatures.AutomationMqttClient, topic);

                // Activate historic data recording for valid value types
                switch (modbusValueInformation.ValueType)
                {
                    // History is enabled only for these five numeric types; Bool values are
                    // forwarded to MQTT without history. Each cast assumes the property's generic
                    // type matches the ValueType string, and a mismatch throws
                    // InvalidCastException.
                    case "Float32":
                        ((IDistributedObjectProperty<float>)valueProperty).EnableHistory(_historicalDataAccessor);
                        break;

                    case "UInt16":
                        ((IDistributedObjectProperty<ushort>)valueProperty).EnableHistory(_historicalDataAccessor);
                        break;

                    case "Int16":
                        ((IDistributedObjectProperty<short>)valueProperty).EnableHistory(_historicalDataAccessor);
                        break;

                    case "UInt32":
                        ((IDistributedObjectProperty<uint>)valueProperty).EnableHistory(_historicalDataAccessor);
                        break;

                    case "Int32":
                        ((IDistributedObjectProperty<int>)valueProperty).EnableHistory(_historicalDataAccessor);
                        break;
                }
            }

            if (modbusValueInformation.IsWritable)
            {
                // Setup MQTT change subscriptions
                switch (modbusValueInformation.ValueType)
                {
                    case "Bool":
                        // bool.TryParse accepts "true" or "false" in any case; "1" or "on" fails
                        // and the message is dropped.
                        _mqttSubscriptionUpdates.TryAdd(topic, payload =>
                        {
                            if (payload != null)
                            {
                                if (bool.TryParse(Encoding.UTF8.GetString(payload), out var boolValue))
                                {
                                    ((IDistributedObjectProperty<bool>)valueProperty).Value = boolValue;
                                    // The property changes only locally until its owner is
                                    // committed.
                                    valueProperty.Owner.Commit();
                                }
                            }
                        });
                        break;

                    case "Float32":
                        _mqttSubscriptionUpdates.TryAdd(topic, payload =>
                        {
                            if (payload != null)
                            {
                                // The invariant culture fixes "." as the decimal separator:
                                // payload bytes "21.5" set 21.5, while "21,5" fails and is
                                // ignored.
                                if (float.TryParse(Encoding.UTF8.GetString(payload), NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out var dataValue))
                                {
                                    ((IDistributedObjectProperty<float>)valueProperty).Value = dataValue;
                                    valueProperty.Owner.Commit();
                                }
                            }
                        });
                        break;

                    case "UInt16":
                        _mqttSubscriptionUpdates.TryAdd(topic, payload =>
                        {
                            if (payload != null)
                            {
                                // NumberStyles.Integer allows surrounding whitespace and a leading
                                // sign. "-5" or "70000" fails for ushort, so out-of-range writes
                                // are silently dropped.
                                if (ushort.TryParse(Encoding.UTF8.GetString(payload), NumberStyles.Integer,
                                    CultureInfo.InvariantCulture, out var dataValue))
                                {
                                    ((IDistributedObjectProperty<ushort>)valueProperty).Value = dataValue;
                                    valueProperty.Owner.Commit();
                                }
                            }
                        });
                        break;

                    case "Int16":
                        _mqttSubscriptionUpdates.TryAdd(topic, payload =>
                        {
                            if (payload != null)
                            {
                                if (short.TryParse(Encoding.UTF8.GetString(payload), NumberStyles.Integer,
                                    CultureInfo.InvariantCulture, out var dataValue))
                                {
                                    ((IDistributedObjectProperty<short>)valueProperty).Value = dataValue;
                                    valueProperty.Owner.Commit();
                                }
                            }
                        });
                        break;

                    case "UInt32":
                        _mqttSubscriptionUpdates.TryAdd(topic, payload =>
                        {
                            if (payload != null)
                            {
                                // Negative text fails for uint, leaving the value unchanged.
                                if (uint.TryParse(Encoding.UTF8.GetString(payload), NumberStyles.Integer,
                                    CultureInfo.InvariantCulture, out var dataValue))
                                {
                                    ((IDistributedObjectProperty<uint>)valueProperty).Value = dataValue;
                                    valueProperty.Owner.Commit();
                                }
                            }
                        });
                        break;

                    case "Int32":
                        _mqttSubscriptionUpdates.TryAdd(topic, payload =>
                        {
                            if (payload != null)
                            {
                                if (int.TryParse(Encoding.UTF8.GetString(payload), NumberStyles.Integer,
                                    CultureInfo.InvariantCulture, out var dataValue))
                                {
                                    ((IDistributedObjectProperty<int>)valueProperty).Value = dataValue;
                                    valueProperty.Owner.Commit();
                                }
                            }
                        });
                        break;
                }
            }
        }

        protected override void CleanupValueProperties()
        {
            base.CleanupValueProperties();
            // Clears the map after the base cleanup, so actions bound to discarded properties can
            // no longer run for their topics.
            _mqttSubscriptionUpdates.Clear();
        }

        private string GetMqttTopic<TValueType>(IDistributedObjectProperty<TValueType> property)
        {
            // Spaces are stripped from the property name before snake casing. For example, "Flow
            // Rate" becomes "FlowRate" first. '#' and '+' are MQTT topic-filter wildcards, so they
            // are replaced with '_' to keep the topic literal.
            return $"{_instanceInformationProvider.InstanceName}/modbus/{property.Owner.Identifier.ToSnakeCase()}/{property.Name.Replace(" ", "").ToSnakeCase()}"
                .Replace('#', '_').Replace('+', '_');
        }

        private void HandleMqttMessageReceived(object sender, MqttMessageReceivedEventArgs e)
        {
            // Topics must match exactly, and messages on unmapped topics are ignored.
            if (_mqttSubscriptionUpdates.TryGetValue(e.ApplicationMessage.Topic, out var action))
            {
                // The payload sequence is copied into a new array, and the action runs on the
                // thread that raised the event.
                action(System.Buffers.BuffersExtensions.ToArray(e.ApplicationMessage.Payload));
            }
        }
    }
}
