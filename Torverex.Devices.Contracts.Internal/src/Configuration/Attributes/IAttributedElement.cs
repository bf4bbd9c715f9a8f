/*
 * Declares an element whose settings are held as attribute accessors. Each accessor is found by an
 * attribute descriptor or by an identifier string. The element also carries its element type, a
 * name with its own string descriptor, a Guid ID and the system model it belongs to. Values can be
 * read, set or reset through the descriptor without handling the accessor.
 */
using System;
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using IAttributeDescriptorBase = Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IAttributeDescriptorBase;

namespace Torverex.Devices.Contracts.Internal.Configuration.Attributes
{
    public interface IAttributedElement
    {
        IAttributedElementType Type { get; }

        ReadOnlyCollection<IAttributeAccessorBase> Attributes { get; }

        string Name { get; set; }
        
        IAttributeDescriptor<string> NameAttributeDescriptor { get; }

        Guid ID { get; }

        ISystemModel Model { get; }

        IAttributeAccessorBase FindAttribute(string identifier);

        IAttributeAccessorBase GetAttribute(IAttributeDescriptorBase descriptor);

        /// <summary>
        /// Used when the descriptor carries MinValue and MaxValue, so the caller gets a range
        /// accessor back. The IComparable constraint matches the one on the range descriptor.
        /// </summary>
        IRangeAttributeAccessor<TValueType> GetAttribute<TValueType>(IRangeAttributeDescriptor<TValueType> descriptor)
            where TValueType : IComparable<TValueType>;

        IAttributeAccessor<TValueType> GetAttribute<TValueType>(IAttributeDescriptor<TValueType> descriptor);

        TValueType GetAttributeValue<TValueType>(IAttributeDescriptor<TValueType> descriptor);

        TValueType GetAttributeValueOrDefault<TValueType>(IAttributeDescriptor<TValueType> descriptor);

        /// <summary>
        /// The returned bool tells the caller whether attributeValue was filled, so no exception is
        /// needed for the miss case.
        /// </summary>
        bool TryGetAttributeValue<TValueType>(IAttributeDescriptor<TValueType> descriptor, out TValueType attributeValue);

        void SetAttributeValue<TValueType>(IAttributeDescriptor<TValueType> descriptor, TValueType value);

        void ResetAttributeValue(IAttributeDescriptorBase descriptor);
    }
}
