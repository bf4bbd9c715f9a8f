using System;
using Torverex.DistributedData.NetCore.Extensions;
using Torverex.Fundamentals.Licensing;
using MQTTnet;

namespace Torverex.DistributedData.NetCore.Mqtt;

public static class DistributedDataMqttExtensions
{
    /// <summary>
    /// Publishes the current value of a distributed object property via MQTT.
    /// </summary>
    /// <typeparam name="TValueType">The property type.</typeparam>
    /// <param name="property">The distributed object property to be published.</param>
    /// <returns>The unchanged <see cref="IDistributedObjectProperty{TValueType}"/>.</returns>
    public static IDistributedObjectProperty<TValueType> PublishCurrentValue<TValueType>(
        this IDistributedObjectProperty<TValueType> property)
    {
        // Properties that do not implement the internal interface are returned as they are without
        // publishing, so the call never fails for other implementations.
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            internalProperty.PublishToMqtt();
        }

        return property;
    }
    
    /// <summary>
    /// Forwards any changes to the distributed object property automatically to the MQTT broker.
    /// </summary>
    /// <typeparam name="TValueType">The property type.</typeparam>
    /// <param name="property">The distributed object property.</param>
    /// <param name="mqttAccessor">The MQTT accessor to be used.</param>
    /// <param name="customTopic">A custom topic to be used for message publishing. When no custom topic is passed, the default topic name pattern is used.</param>
    /// <returns>The unchanged <see cref="IDistributedObjectProperty{TValueType}"/>.</returns>
    public static IDistributedObjectProperty<TValueType> ForwardChangesToMqtt<TValueType>(
        this IDistributedObjectProperty<TValueType> property, IMqttAccessor mqttAccessor, LicensableFeatures? requiredFeature, string customTopic = null)
    {
        // Other implementations of the property interface are passed through with no forwarding
        // set up.
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            ForwardChangesToMqtt(internalProperty, mqttAccessor, customTopic, requiredFeature);
        }

        return property;
    }
    
    /// <summary>
    /// Forwards any changes to the distributed object property automatically to the MQTT broker based on a predicate function.
    /// </summary>
    /// <typeparam name="TValueType">The property type.</typeparam>
    /// <param name="property">The distributed object property.</param>
    /// <param name="mqttAccessor">The MQTT accessor to be used.</param>
    /// <param name="predicateFunc">The predicate function that determines whether messages should be forwarded to MQTT.</param>
    /// <param name="customTopic">A custom topic to be used for message publishing. When no custom topic is passed, the default topic name pattern is used.</param>
    /// <returns>The unchanged <see cref="IDistributedObjectProperty{TValueType}"/>.</returns>
    public static IDistributedObjectProperty<TValueType> ForwardChangesToMqtt<TValueType>(
        this IDistributedObjectProperty<TValueType> property,
        IMqttAccessor mqttAccessor, 
        Func<IDistributedObjectProperty<TValueType>, bool> predicateFunc,
        LicensableFeatures? requiredFeature,
        string customTopic = null)
    {
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            // The predicate is evaluated once, at setup, not on each change; a false result clears
            // any earlier forwarding, so calling this again with a changed condition turns
            // forwarding off as well as on.
            if (predicateFunc(property))
            {
                ForwardChangesToMqtt(internalProperty, mqttAccessor, customTopic, requiredFeature);
            }
            else
            {
                property.DisableForwarding<TValueType>();
            }
        }
        return property;
    }

    /// <summary>
    /// Forwards any changes to the distributed object list property automatically to the MQTT broker.
    /// </summary>
    /// <typeparam name="TValueType">The property type.</typeparam>
    /// <param name="property">The distributed object list property.</param>
    /// <param name="mqttAccessor">The MQTT accessor to be used.</param>
    /// <param name="customTopic">A custom topic to be used for message publishing. When no custom topic is passed, the default topic name pattern is used.</param>
    /// <returns>The unchanged <see cref="IDistributedObjectListProperty{TValueType}"/>.</returns>
    public static IDistributedObjectListProperty<TValueType> ForwardChangesToMqtt<TValueType>(
        this IDistributedObjectListProperty<TValueType> property, IMqttAccessor mqttAccessor, LicensableFeatures? requiredFeature, string customTopic = null)
    {
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            ForwardChangesToMqtt(internalProperty, mqttAccessor, customTopic, requiredFeature);
        }

        return property;
    }
    
    /// <summary>
    /// Forwards any changes to the distributed object list property automatically to the MQTT broker.
    /// </summary>
    /// <typeparam name="TValueType">The property type.</typeparam>
    /// <param name="property">The distributed object list property.</param>
    /// <param name="mqttAccessor">The MQTT accessor to be used.</param>
    /// <param name="predicateFunc">The predicate function that determines whether messages should be forwarded to MQTT.</param>
    /// <param name="customTopic">A custom topic to be used for message publishing. When no custom topic is passed, the default topic name pattern is used.</param>
    /// <returns>The unchanged <see cref="IDistributedObjectListProperty{TValueType}"/>.</returns>
    public static IDistributedObjectListProperty<TValueType> ForwardChangesToMqtt<TValueType>(
        this IDistributedObjectListProperty<TValueType> property,
        IMqttAccessor mqttAccessor,
        Func<IDistributedObjectListProperty<TValueType>, bool> predicateFunc,
        LicensableFeatures? requiredFeature,
        string customTopic = null)
    {
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            // As with single values, the condition is checked only here and a false result removes
            // a publish action set before.
            if (predicateFunc(property))
            {
                ForwardChangesToMqtt(internalProperty, mqttAccessor, customTopic, requiredFeature);
            }
            else
            {
                property.DisableForwarding<TValueType>();
            }
        }
        return property;
    }

    /// <summary>
    /// Publishes the current value of a distributed object list property via MQTT.
    /// </summary>
    /// <typeparam name="TValueType">The property type.</typeparam>
    /// <param name="property">The distributed object list property to be published.</param>
    /// <returns>The unchanged <see cref="IDistributedObjectListProperty{TValueType}"/>.</returns>
    public static IDistributedObjectListProperty<TValueType> PublishCurrentValue<TValueType>(
        this IDistributedObjectListProperty<TValueType> property)
    {
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            internalProperty.PublishToMqtt();
        }

        return property;
    }

    static void ForwardChangesToMqtt(IDistributedObjectPropertyInternal propertyInternal, IMqttAccessor mqttAccessor, string customTopic, LicensableFeatures? requiredFeature)
    {
        // An empty custom topic counts as none and falls back to the default pattern, so a blank
        // string never becomes a topic.
        if (string.IsNullOrEmpty(customTopic))
        {
            customTopic = GetDefaultTopicForProperty(propertyInternal);
        }
        
        // The closure captures the resolved topic once, so a later rename of owner, object or
        // property does not change where this property publishes; calling this again replaces the
        // earlier action rather than adding a second one.
        propertyInternal.SetPublishAction(value =>
        {
            // The publish task is not awaited, so the setter never waits for the broker and a
            // failed publish does not reach the code that changed the value. The licensed feature
            // is handed to the accessor, which decides whether a message may go out.
            mqttAccessor.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(customTopic).WithPayload(value).Build(), requiredFeature);
        });
    }

    public static IDistributedObjectProperty<TValueType> DisableForwarding<TValueType>(
        this IDistributedObjectProperty<TValueType> property)
    {
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            // A null action stops forwarding; values set afterwards are not sent until forwarding
            // is set up again.
            internalProperty.SetPublishAction(null);
        }
        return property;
    }

    public static IDistributedObjectListProperty<TValueType> DisableForwarding<TValueType>(
        this IDistributedObjectListProperty<TValueType> property)
    {
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            internalProperty.SetPublishAction(null);
        }
        return property;
    }
    
    /// <summary>
    /// Gets the default MQTT topic used by a distributed object property.
    /// </summary>
    /// <param name="property">The distributed object property.</param>
    /// <returns>The MQTT topic used.</returns>
    public static string GetMqttTopic<TValueType>(this IDistributedObjectProperty<TValueType> property)
    {
        // Null is returned for implementations without the internal interface, so callers must
        // handle a missing topic.
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            return GetDefaultTopicForProperty(internalProperty);
        }

        return null;
    }

    /// <summary>
    /// Gets the default MQTT topic used by a distributed object list property.
    /// </summary>
    /// <param name="property">The distributed object list property.</param>
    /// <returns>The MQTT topic used.</returns>
    public static string GetMqttTopic<TValueType>(this IDistributedObjectListProperty<TValueType> property)
    {
        if (property is IDistributedObjectPropertyInternal internalProperty)
        {
            return GetDefaultTopicForProperty(internalProperty);
        }

        return null;
    }

    /// <summary>
    /// Gets the default MQTT topic used by a <see cref="DistributedObject"/>.
    /// </summary>
    /// <param name="distributedObject">The <see cref="DistributedObject"/>.</param>
    /// <returns>The MQTT topic used.</returns>
    public static string GetMqttTopic(this DistributedObject distributedObject)
    {
        // Object topics have two levels, owner/object, and use the same wildcard replacement as
        // property topics so both stay consistent.
        var topic =
            $"{distributedObject.Owner.Name.ToSnakeCase()}/{distributedObject.Identifier.ToSnakeCase()}";
            
        // MQTT treats '#' and '+' as subscription wildcards, so names holding them would yield
        // topics that cannot be published to; each is replaced by '_'. Example: owner "Grid+",
        // object "Meter#1" become "grid_/meter_1" if snake casing keeps those characters.
        return topic.Replace('#', '_').Replace('+', '_');
    }
    
    static string GetDefaultTopicForProperty(
        IDistributedObjectPropertyInternal propertyInternal)
    {
        // The pattern is owner/object/property in snake case, one level deeper than the object
        // topic, so a subscription to the object topic followed by "/#" receives every property of
        // that object.
        var socketTopic =
            $"{propertyInternal.Owner.Owner.Name.ToSnakeCase()}/{propertyInternal.Owner.Identifier.ToSnakeCase()}/{propertyInternal.Name.ToSnakeCase()}";
            
        // Prevent wildcards in topics
        return socketTopic.Replace('#', '_').Replace('+', '_');
    }
}
