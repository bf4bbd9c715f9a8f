/*
 * Describes a double-valued attribute with lower and upper limits, serialized by the shared
 * DoubleSerializer. The three-argument constructor allows the whole range from double.MinValue to
 * double.MaxValue, and the five-argument one takes explicit limits.
 */
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    /// <summary>
    /// Attribute descriptor for a double attribute.
    /// </summary>
    public class DoubleAttributeDescriptor : RangeAttributeDescriptor<double>, IDoubleAttributeDescriptor
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DoubleAttributeDescriptor(string name, string description, double defaultValue)
            : base(name, description, defaultValue, DoubleSerializer.Instance, double.MinValue, double.MaxValue)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DoubleAttributeDescriptor(string name, string description, double defaultValue, double minValue, double maxValue)
            : base(name, description, defaultValue, DoubleSerializer.Instance, minValue, maxValue)
        {
        }

        /// <summary>
        /// AttributedElement calls this once per descriptor while building an element, so each
        /// element gets its own accessor tied to this shared descriptor. The accessor must remain a
        /// range accessor, because GetAttribute for a range descriptor casts it to
        /// IRangeAttributeAccessor&lt;double&gt;.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new Torverex.Devices.Configuration.Accessors.DoubleAttributeAccessor(owner, this);
        }
    }
}
