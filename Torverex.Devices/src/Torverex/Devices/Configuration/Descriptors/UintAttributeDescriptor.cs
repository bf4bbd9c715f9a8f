/*
 * Describes a uint-valued attribute with lower and upper limits, serialized by UIntSerializer.
 */
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class UintAttributeDescriptor : RangeAttributeDescriptor<uint>, IUintAttributeDescriptor
    {
        /// <summary>
        /// Without explicit limits the range is every uint, from 0 to uint.MaxValue (4294967295).
        /// </summary>
        public UintAttributeDescriptor(string identifier, string description, uint defaultValue)
            : base(identifier, description, defaultValue, UIntSerializer.Instance, uint.MinValue, uint.MaxValue)
        {
        }

        /// <summary>
        /// This overload names its first parameter name rather than identifier, but passes it to
        /// the same base parameter, so both overloads set the identifier.
        /// </summary>
        public UintAttributeDescriptor(string name, string description, uint defaultValue, uint minValue, uint maxValue)
            : base(name, description, defaultValue, UIntSerializer.Instance, minValue, maxValue)
        {
        }

        #region IUintAttributeDescriptor Members

        /// <summary>
        /// Returns a new UintAttribute for each owning element.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new UintAttribute(owner, this);
        }

        #endregion
    }
}
