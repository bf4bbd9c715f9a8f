using System;
using System.Linq;
using Torverex.DistributedData;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;


namespace Torverex.Sympholight.Devices
{
    public static class DistributedObjectPropertyExtensionMethods
    {
        /// <summary>
        /// Updates DistributedObjectProperty with a single enumerated value corresponding to one that is associated with a device configuration attribute.
        /// </summary>
        /// <typeparam name="TValueTypeOutput">The data type of the DistributedObjectProperty that has a DistributedRepository value domain. It must be an enumeration type.</typeparam>
        /// <typeparam name="TValueTypeInput">The data type of the devices that are associated with the objectAttributedElements parameter.</typeparam>
        /// <param name="objectListProperty">Updates its DistributedObjectProperty with the value of a device configuration attribute represented in objectWithAttributes parameter.</param>
        /// <param name="objectAttributedElement">Represents a device object whose attribute value is updated into the objectProperty parameter.</param>
        /// <param name="attribute">An descriptor that represents the enumerated typed attribute to read from objectAttributedElement.</param>
        internal static void SetEnumValue<TValueTypeOutput,TValueTypeInput>(this IDistributedObjectProperty<TValueTypeOutput> objectListProperty, IAttributedElement objectAttributedElement, EnumAttributeDescriptor<TValueTypeInput> attribute)
            where TValueTypeOutput : struct, IConvertible
            where TValueTypeInput : struct, IConvertible
        {
            // A null property makes the call a no-op. A null element is not checked and would
            // throw.
            if (objectListProperty != null)
            {
                var attributeValue = objectAttributedElement.GetAttributeValueOrDefault(attribute);
                // Converts between the two enums by member name, not by numeric value. A value
                // with no defined name leaves the property unchanged.
                var attributeEnum = Enum.GetName(typeof(TValueTypeInput), attributeValue);

                if (attributeEnum != null)
                {
                    // Enum.Parse throws if the output enum has no member of the same name.
                    var newValue = (TValueTypeOutput)Enum.Parse(typeof(TValueTypeOutput), attributeEnum);
                    objectListProperty.Value = newValue;
                }
            }
        }

        /// <summary>
        /// Updates DistributedObjectProperty with the first enumerated value corresponding to one that is associated with a device configuration attribute.
        /// </summary>
        /// <typeparam name="TValueTypeOutput">The data type of the DistributedObjectProperty that has a DistributedRepository value domain. It must be an enumeration type.</typeparam>
        /// <typeparam name="TValueTypeInput">The data type of the devices that are associated with the objectAttributedElements parameter.</typeparam>
        /// <param name="objectListProperty">Updates its DistributedObjectProperty with the first value from a list device configuration attribute represented in objectAttributedElements parameter.</param>
        /// <param name="objectAttributedElements">Represents a collection of device object whose attribute values are updated into the objectListProperty parameter.</param>
        /// <param name="attribute">An descriptor that represents the enumerated typed attribute to read from each of the objectAttributedElements elements.</param>
        internal static void SetEnumValue<TValueTypeOutput, TValueTypeInput>(this IDistributedObjectProperty<TValueTypeOutput> objectListProperty, System.Collections.Generic.IEnumerable<IAttributedElement> objectAttributedElements, EnumAttributeDescriptor<TValueTypeInput> attribute)
            where TValueTypeOutput : struct, IConvertible
            where TValueTypeInput : struct, IConvertible
        {
            // An empty collection sets the property to default(TValueTypeOutput), which is the
            // member with value 0.
            if (objectListProperty != null)
            {
                // An input value with no name gives a null name, and Enum.Parse then throws. This
                // differs from the single-element overload, which skips such values.
                var newValue = objectAttributedElements
                    .Select(busInterface => busInterface.GetAttributeValueOrDefault(attribute))
                    .Select(attributeEnum => Enum.GetName(typeof(TValueTypeInput), attributeEnum))
                    .Select(enumName => (TValueTypeOutput) Enum.Parse(typeof(TValueTypeOutput), enumName))
                    .FirstOrDefault();

                objectListProperty.Value = newValue;
            }
        }

        /// <summary>
        /// Updates DistributedObjectListProperty with a list of enumerated values corresponding to those that are associated with device configuration attributes.
        /// </summary>
        /// <typeparam name="TValueTypeOutput">The data type of a list in the DistributedObjectListProperty that has a DistributedRepository value domain. It must be an enumeration type</typeparam>
        /// <typeparam name="TValueTypeInput">The data type of the devices that are associated with the objectAttributedElements parameter.</typeparam>
        /// <param name="objectListProperty">Updates its DistributedObjectListProperty with a list of values from a device configuration attribute represented in objectAttributedElements parameter.</param>
        /// <param name="objectAttributedElements">Represents a collection of device objects whose attribute values are updated into the objectListProperty parameter.</param>
        /// <param name="attribute">An descriptor that represents the enumerated typed attribute to read from each of the objectAttributedElements elements.</param>
        internal static void SetEnumListValues<TValueTypeOutput, TValueTypeInput>(this IDistributedObjectListProperty<TValueTypeOutput> objectListProperty, System.Collections.Generic.IEnumerable<IAttributedElement> objectAttributedElements, EnumAttributeDescriptor<TValueTypeInput> attribute)
            where TValueTypeOutput : struct, IConvertible
            where TValueTypeInput : struct, IConvertible
        {
            if (objectListProperty != null)
            {
                // The query is deferred, so any parse failure happens inside UpdateValue.
                var newValues = objectAttributedElements
                    .Select(busInterface => busInterface.GetAttributeValueOrDefault(attribute))
                    .Select(attributeEnum => Enum.GetName(typeof(TValueTypeInput), attributeEnum))
                    .Select(enumName => (TValueTypeOutput)Enum.Parse(typeof(TValueTypeOutput), enumName));

                objectListProperty.UpdateValue(newValues);
            }
        }

        /// <summary>
        /// Updates DistributedObjectProperty with a single value from device configuration attribute represented in objectWithAttributes parameter.
        /// </summary>
        /// <typeparam name="TValueType">The data type of the DistributedObjectProperty that has a DistributedRepository value domain.</typeparam>
        /// <param name="objectListProperty">Updates its DistributedObjectProperty with the value of a device configuration attribute represented in objectWithAttributes parameter.</param>
        /// <param name="objectWithAttributes">Represents a device object whose attribute value is updated into the objectProperty parameter.</param>
        /// <param name="attribute">An descriptor that represents the typed attribute to read from objectWithAttributes.</param>
        internal static void SetObjectValue<TValueType>(this IDistributedObjectProperty<TValueType> objectListProperty, IAttributedElement objectWithAttributes, AttributeDescriptor<TValueType> attribute)
        {
            // Unlike the collection overloads, this one also ignores a null element.
            if (objectListProperty != null && objectWithAttributes != null)
            {
                var value = objectWithAttributes.GetAttributeValueOrDefault(attribute);
                objectListProperty.Value = value;
            }
        }

        /// <summary>
        /// Updates DistributedObjectProperty with the first value from device configuration attribute represented in objectWithAttributes parameter.
        /// </summary>
        /// <typeparam name="TValueType">The data type of the DistributedObjectProperty that has a DistributedRepository value domain.</typeparam>
        /// <param name="objectListProperty">Updates its DistributedObjectProperty with the first value from a device configuration attribute of the collection objectAttributedElements parameter.</param>
        /// <param name="objectAttributedElements">Represents a collection of device object whose attribute values are updated into the objectProperty parameter.</param>
        /// <param name="attribute">An descriptor that represents the typed attribute to read from objectWithAttributes.</param>
        internal static void SetObjectValue<TValueType>(this IDistributedObjectProperty<TValueType> objectListProperty, System.Collections.Generic.IEnumerable<IAttributedElement> objectAttributedElements, AttributeDescriptor<TValueType> attribute)
        {
            // An empty collection sets default(TValueType), which is null for reference types.
            if (objectListProperty != null)
            {
                var value = objectAttributedElements.Select(busInterface => busInterface.GetAttributeValueOrDefault(attribute));
                // Only the first element's attribute is read, because FirstOrDefault stops the
                // deferred query there.
                objectListProperty.Value = value.FirstOrDefault();
            }
        }

        /// <summary>
        /// Updates DistributedObjectListProperty with a value from each device configuration attribute represented in objectAttributedElements parameter.
        /// </summary>
        /// <typeparam name="TValueType">The data type of the DistributedObjectProperty that has a DistributedRepository value domain.</typeparam>
        /// <param name="objectListProperty">Updates its DistributedObjectListProperty with a value for each device configuration attribute in the collection objectAttributedElements parameter.</param>
        /// <param name="objectAttributedElements">Represents a collection of device objects whose attribute values are updated into the objectListProperty parameter.</param>
        /// <param name="attribute">An descriptor that represents the typed attribute to read from each member of the collection objectWithAttributes</param>
        internal static void SetObjectListValues<TValueType>(this IDistributedObjectListProperty<TValueType> objectListProperty, System.Collections.Generic.IEnumerable<IAttributedElement> objectAttributedElements, AttributeDescriptor<TValueType> attribute)
        {
            if (objectListProperty != null)
            {
                // Produces one value per element, in the order the collection enumerates.
                var values = objectAttributedElements.Select(busInterface => busInterface.GetAttributeValueOrDefault(attribute));
                objectListProperty.UpdateValue(values);
            }
        }

        /// <summary>
        /// Updates a DistributedObjectListProperty with the value from a configuration attribute that is converted to a primitive.
        /// </summary>
        /// <typeparam name="TOutputType">The data type that the converted attribute value is set to as output.</typeparam>
        /// <typeparam name="TInputType">The data type tha the configuration attribute is set to as input.</typeparam>
        /// <param name="objectListProperty">Updates its DistributedObjectListProperty with a value for each device configuration attribute in the collection objectAttributedelements parameter.</param>
        /// <param name="objecAttributedElements">Represents a collection of device object whose attribute values are updated into the objectListProperty parameter.</param>
        /// <param name="attribute">An descriptor that represents the typed attribute to read from each member of the collection objectWithAttributes.</param>
        /// <param name="valueMapping">A function of that converts a TInputType to a TOutputType.</param>
        internal static void SetObjectListValues<TOutputType, TInputType>(this IDistributedObjectListProperty<TOutputType> objectListProperty, System.Collections.Generic.IEnumerable<IAttributedElement> objecAttributedElements, AttributeDescriptor<TInputType> attribute, Func<TInputType, TOutputType> valueMapping)
        {
            // The mapping runs once per element, when UpdateValue enumerates the query. A null
            // mapping throws only at that point.
            if (objectListProperty != null)
            {
                var values = objecAttributedElements.Select(busInterface => valueMapping(busInterface.GetAttributeValueOrDefault(attribute)));

                objectListProperty.UpdateValue(values);
            }
        }
    }
}
