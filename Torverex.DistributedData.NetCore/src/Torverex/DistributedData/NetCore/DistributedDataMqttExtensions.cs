using Torverex.DistributedData;
using MQTTnet;
using System.Threading;

namespace Torverex.DistributedData.NetCore
{
    /// <summary>
    /// Contains extensions for the DistributedData MQTT gateway functionality.
    /// </summary>
    public static class DistributedDataMqttExtensions
    {
        /// <summary>
        /// Forwards changes in this property to an MQTT accessor.
        /// </summary>
        /// <typeparam name="TValueType">The value type of the property.</typeparam>
        /// <param name="property">The property.</param>
        /// <param name="mqttAccessor">The MQTT accessor.</param>
        /// <param name="customTopic">An optional custom MQTT topic to use.</param>
        /// <returns>The input property.</returns>
        public static IDistributedObjectProperty<TValueType> ForwardChangesToMqtt<TValueType>(this IDistributedObjectProperty<TValueType> property, IMqttAccessor mqttAccessor, string customTopic = null)
        {
            // Properties that do not implement the internal interface are returned unchanged, so
            // the call quietly has no effect on them.
            if (property is IDistributedObjectPropertyInternal propertyTarget)
            {
                SetupMqttForwarding(propertyTarget, mqttAccessor, customTopic);
            }

            return property;
        }

        /// <summary>
        /// Forwards changes in this property to an MQTT accessor.
        /// </summary>
        /// <typeparam name="TValueType">The value type of the property.</typeparam>
        /// <param name="property">The property.</param>
        /// <param name="mqttAccessor">The MQTT accessor.</param>
        /// <param name="customTopic">An optional custom MQTT topic to use.</param>
        /// <returns>The input property.</returns>
        public static IDistributedObjectListProperty<TValueType> ForwardChangesToMqtt<TValueType>(this IDistributedObjectListProperty<TValueType> property, IMqttAccessor mqttAccessor, string customTopic = null)
        {
            if (property is IDistributedObjectPropertyInternal propertyTarget)
            {
                SetupMqttForwarding(propertyTarget, mqttAccessor, customTopic);
            }

            return property;
        }

        /// <summary>
        /// Disables forwarding to MQTT.
        /// </summary>
        /// <typeparam name="TValueType">The value type of the property.</typeparam>
        /// <param name="property">The property.</param>
        /// <returns>The input property.</returns>
        public static IDistributedObjectProperty<TValueType> DisableForwarding<TValueType>(this IDistributedObjectProperty<TValueType> property)
        {
            if (property is IDistributedObjectPropertyInternal propertyTarget)
            {
                // A null publish action switches forwarding off. A later ForwardChangesToMqtt call
                // can switch it on again.
                propertyTarget.SetPublishAction(null);
            }

            return property;
        }

        /// <summary>
        /// Disables forwarding to MQTT.
        /// </summary>
        /// <typeparam name="TValueType">The value type of the property.</typeparam>
        /// <param name="property">The property.</param>
        /// <returns>The input property.</returns>
        public static IDistributedObjectListProperty<TValueType> DisableForwarding<TValueType>(this IDistributedObjectListProperty<TValueType> property)
        {
            if (property is IDistributedObjectPropertyInternal propertyTarget)
            {
                propertyTarget.SetPublishAction(null);
            }

            return property;
        }

        /// <summary>
        /// Gets the MQTT topic of this property.
        /// </summary>
        /// <typeparam name="TValueType">The value type of the property.</typeparam>
        /// <param name="property">The property.</param>
        /// <returns>The MQTT topic of this property.</returns>
        public static string GetMqttTopic<TValueType>(this IDistributedObjectProperty<TValueType> property)
        {
            // Returns null when the property does not implement the internal interface, so callers
            // must allow for a missing topic.
            if (property is IDistributedObjectPropertyInternal propertyTarget)
            {
                return GetPropertyTopic(propertyTarget);
            }

            return null;
        }

        /// <summary>
        /// Gets the MQTT topic of this property.
        /// </summary>
        /// <typeparam name="TValueType">The value type of the property.</typeparam>
        /// <param name="property">The property.</param>
        /// <returns>The MQTT topic of this property.</returns>
        public static string GetMqttTopic<TValueType>(this IDistributedObjectListProperty<TValueType> property)
        {
            if (property is IDistributedObjectPropertyInternal propertyTarget)
            {
                return GetPropertyTopic(propertyTarget);
            }

            return null;
        }

        /// <summary>
        /// Gets the default MQTT topic of a distributed object.
        /// </summary>
        /// <param name="distributedObject">The distributed object.</param>
        /// <returns>The default MQTT topic of the distributed object.</returns>
        public static string GetMqttTopic(this DistributedObject distributedObject)
        {
            // The topic is "owner/identifier" in lower case. '#' and '+' become '_' because MQTT
            // reserves them as wildcards. For example, repository "Plant" with object "Line#1"
            // gives "plant/line_1".
            return $"{distributedObject.Owner.Name.ToLowerInvariant()}/{distributedObject.Identifier.ToLowerInvariant()}".Replace('#', '_').Replace('+', '_');
        }

        private static void SetupMqttForwarding(IDistributedObjectPropertyInternal property, IMqttAccessor mqttAccessor, string customTopic)
        {
            // A null or empty custom topic falls back to the derived "owner/object/property"
            // topic. The topic is fixed once, here, so later renames do not change where values
            // go.
            if (string.IsNullOrEmpty(customTopic))
            {
                customTopic = GetPropertyTopic(property);
            }

            property.SetPublishAction(value =>
            {
                // The returned task is not awaited, so every change is sent without blocking.
                // Publish failures never reach the code that changed the property.
                mqttAccessor.PublishAsync(new MqttApplicationMessageBuilder()
                    .WithTopic(customTopic)
                    .WithPayload(value).Build(), CancellationToken.None);
            });
        }

        private static string GetPropertyTopic(IDistributedObjectPropertyInternal property)
        {
            // This has the same shape as the object topic with the property name added, for
            // example "plant/line_1/speed". Lower-casing means names that differ only in case
            // share a topic.
            return $"{property.Owner.Owner.Name.ToLowerInvariant()}/{property.Owner.Identifier.ToLowerInvariant()}/{property.Name.ToLowerInvariant()}".Replace('#', '_').Replace('+', '_');
        }
    }
}
