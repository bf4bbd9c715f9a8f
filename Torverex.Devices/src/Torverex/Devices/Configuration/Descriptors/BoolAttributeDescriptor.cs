/*
 * Describes a bool attribute. It always pairs the value with the shared BoolSerializer.Instance
 * and builds BoolAttributeAccessor objects for owners.
 */
using Torverex.Base.Data.Serialization;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class BoolAttributeDescriptor : AttributeDescriptor<bool>, IBoolAttributeDescriptor
    {
        public BoolAttributeDescriptor(string identifier, string description, bool initialValue)
            : base(identifier, description, initialValue, BoolSerializer.Instance)
        {
        }

        /// <summary>
        /// Builds a new accessor on every call and passes itself in, so the descriptor holds no
        /// per-owner state.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor(owner, this);
        }
    }
}
