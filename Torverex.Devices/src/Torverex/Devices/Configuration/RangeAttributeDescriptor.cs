/*
 * Extends the base attribute descriptor with a minimum and a maximum. A derived type's constructor
 * sets them once, and they are exposed read-only. RangeAttributeAccessor copies them as its
 * starting bounds.
 */
using Torverex.Devices.Configuration.Descriptors;
namespace Torverex.Devices.Configuration
{
    using System;

    using Torverex.Base.Data.Serialization;

    /// <summary>
    /// Describes an attribute whose values have a minimum and maximum.
    /// </summary>
    public abstract class RangeAttributeDescriptor<TValueType> : AttributeDescriptor<TValueType> where TValueType: IComparable<TValueType>
    {
        #region Fields (2)

        /// <summary>
        /// The bounds are readonly, so they cannot change after construction; an accessor that
        /// needs different bounds changes its own copies instead.
        /// </summary>
        private readonly TValueType m_minValue;
        private readonly TValueType m_maxValue;

        #endregion Fields

        protected RangeAttributeDescriptor(string identifier, string description, TValueType initialValue, IValueTypeSerializer<TValueType> valueSerializer, TValueType minValue, TValueType maxValue)
            : base(identifier, description, initialValue, valueSerializer)
        {
            this.m_minValue = minValue;
            this.m_maxValue = maxValue;
        }

        #region Properties (2)

        public TValueType MinValue
        {
            get
            {
                return m_minValue;
            }
        }

        public TValueType MaxValue
        {
            get
            {
                return m_maxValue;
            }
        }

        #endregion Properties
    }
}
