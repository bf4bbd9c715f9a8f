/*
 * Describes a byte attribute with an allowed range. It always uses the shared
 * ByteSerializer.Instance and builds ByteAttributeAccessor objects for owners.
 */
using System;
using Torverex.Base.Data.Serialization;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class ByteAttributeDescriptor : RangeAttributeDescriptor<byte>, IByteAttributeDescriptor
    {
        /// <summary>
        /// Uses the full byte range, Byte.MinValue 0 to Byte.MaxValue 255.
        /// </summary>
        public ByteAttributeDescriptor(string identifier, string description, byte defaultValue)
            : base(identifier, description, defaultValue, ByteSerializer.Instance, Byte.MinValue, Byte.MaxValue)
        {
        }

        /// <summary>
        /// This class does not check that the default lies between minValue and maxValue or that
        /// minValue is at most maxValue.
        /// </summary>
        public ByteAttributeDescriptor(string identifier, string description, byte defaultValue, byte minValue, byte maxValue)
            : base(identifier, description, defaultValue, ByteSerializer.Instance, minValue, maxValue)
        {
        }

        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new Torverex.Devices.Configuration.Accessors.ByteAttributeAccessor(owner, this);
        }
    }
}
