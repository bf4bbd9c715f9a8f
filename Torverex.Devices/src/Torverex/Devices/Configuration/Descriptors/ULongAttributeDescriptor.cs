/*
 * Describes a ulong-valued attribute with lower and upper limits, serialized by ULongSerializer.
 */
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class ULongAttributeDescriptor : RangeAttributeDescriptor<ulong>, IULongAttributeDescriptor
    {
        /// <summary>
        /// Without explicit limits the range is every ulong, from ulong.MinValue (0) to
        /// ulong.MaxValue (18446744073709551615).
        /// </summary>
        public ULongAttributeDescriptor(string identifier, string description, ulong defaultValue)
            : base(identifier, description, defaultValue, ULongSerializer.Instance, ulong.MinValue, ulong.MaxValue)
        {
        }

        /// <summary>
        /// The limits are stored as given, and RangeAttributeDescriptor does not compare them with
        /// each other or with defaultValue.
        /// </summary>
        public ULongAttributeDescriptor(string identifier, string description, ulong defaultValue, ulong minValue, ulong maxValue)
            : base(identifier, description, defaultValue, ULongSerializer.Instance, minValue, maxValue)
        {
        }

        #region IULongAttributeDescriptor Members

        /// <summary>
        /// Returns a ULongAttribute, which range lookups in AttributedElement cast to
        /// IRangeAttributeAccessor&lt;ulong&gt;.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new ULongAttribute(owner, this);
        }

        #endregion
    }
}
