/*
 * Base for descriptors whose values have a lower and upper limit. It only stores the limits
 * alongside what AttributeDescriptor keeps, and the IComparable constraint lets code holding the
 * descriptor compare values against them.
 */
using System;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Base.Data.Serialization;

namespace Torverex.Devices.Configuration.Descriptors
{
    /// <summary>
    /// AttributedElement.GetAttribute for a range descriptor casts the found accessor to
    /// IRangeAttributeAccessor&lt;TValueType&gt;, so each subclass's CreateAttribute must return
    /// such an accessor.
    /// </summary>
    public abstract class RangeAttributeDescriptor<TValueType> : AttributeDescriptor<TValueType>, IRangeAttributeDescriptor<TValueType> where TValueType : IComparable<TValueType>
    {
        private readonly TValueType minValue;
        private readonly TValueType maxValue;
        /// <summary>
        /// Neither limit is checked against the other or against initialValue.
        /// </summary>
        protected RangeAttributeDescriptor(string identifier, string description, TValueType initialValue, Torverex.Contracts.Internal.IValueTypeSerializer<TValueType> valueSerializer, TValueType minValue, TValueType maxValue)
            : base(identifier, description, initialValue, valueSerializer)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        public TValueType MinValue
        {
            get { return minValue; }
        }

        public TValueType MaxValue
        {
            get { return maxValue; }
        }
    }
}
