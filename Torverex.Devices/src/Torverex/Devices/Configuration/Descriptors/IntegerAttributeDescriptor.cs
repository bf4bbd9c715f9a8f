/*
 * Describes an int-valued attribute with lower and upper limits, serialized by IntSerializer.
 */
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class IntegerAttributeDescriptor : RangeAttributeDescriptor<int>, IIntegerAttributeDescriptor
    {
        /// <summary>
        /// Without explicit limits the range spans every int, from int.MinValue (-2147483648) to
        /// int.MaxValue (2147483647).
        /// </summary>
        public IntegerAttributeDescriptor(string identifier, string description, int defaultValue)
            : base(identifier, description, defaultValue, IntSerializer.Instance, int.MinValue, int.MaxValue)
        {
        }

        /// <summary>
        /// Neither this constructor nor RangeAttributeDescriptor compares the limits with each
        /// other or with defaultValue.
        /// </summary>
        public IntegerAttributeDescriptor(string identifier, string description, int defaultValue, int minValue, int maxValue)
            : base(identifier, description, defaultValue, IntSerializer.Instance, minValue, maxValue)
        {
        }

        #region IIntegerAttributeDescriptor Members

        /// <summary>
        /// Returns an IntegerAttribute, which AttributedElement's range lookup casts to
        /// IRangeAttributeAccessor&lt;int&gt;.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new IntegerAttribute(owner, this);
        }

        #endregion
    }
}
