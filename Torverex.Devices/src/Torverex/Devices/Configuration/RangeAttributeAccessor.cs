/*
 * Keeps an attribute value between a minimum and a maximum. The bounds are copied from the
 * RangeAttributeDescriptor when the accessor is built. Every write to Value is clamped into them.
 * Changing MinValue or MaxValue re-clamps the current value by going through the Value setter, so
 * change notifications still fire. The stored value lives in the base accessor's _value field.
 */
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Attributes;
namespace Torverex.Devices.Configuration
{
    using System;

    /// <summary>
    /// The base class for range-enabled attribute accessors.
    /// </summary>
    /// <typeparam name="TValueType">The underlying type of the values managed by this accessor.</typeparam>
    public abstract class RangeAttributeAccessor<TValueType> : AttributeAccessor<TValueType> where TValueType : IComparable<TValueType>
    {
        /// <summary>
        /// These are per-accessor bounds: they start as the descriptor's bounds and can be changed
        /// here without touching the descriptor.
        /// </summary>
        private TValueType m_minValue;
        private TValueType m_maxValue;

        protected RangeAttributeAccessor(AttributedElement owner, RangeAttributeDescriptor<TValueType> descriptor)
            : base(owner, descriptor)
        {
            m_minValue = descriptor.MinValue;
            m_maxValue = descriptor.MaxValue;
        }

        public override TValueType Value
        {
            get
            {
                return _value;
            }

            set
            {
                // With bounds 0 and 10, writing 15 stores 10, writing -3 stores 0, and writing 7
                // stores 7.
                TValueType clampedValue = value;

                if (clampedValue.CompareTo(m_minValue) < 0)
                {
                    clampedValue = m_minValue;
                }

                if (clampedValue.CompareTo(m_maxValue) > 0)
                {
                    clampedValue = m_maxValue;
                }

                // FireChanging and FireChanged run only when the clamped value differs from the
                // current one, so writing 15 while the value is already 10 raises no events.
                if (_value.CompareTo(clampedValue) != 0)
                {
                    FireChanging();
                    _value = clampedValue;
                    FireChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum value this accessor can have.
        /// </summary>
        public TValueType MaxValue
        {
            get
            {
                return m_maxValue;
            }
            set
            {
                // The new bound is stored before the check so the Value setter clamps against it;
                // lowering the maximum to 5 while the value is 8 stores 5 and fires both change
                // events.
                m_maxValue = value;

                if (_value.CompareTo(m_maxValue) > 0)
                {
                    Value = m_maxValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum value this accessor can have.
        /// </summary>
        public TValueType MinValue
        {
            get
            {
                return m_minValue;
            }
            set
            {
                m_minValue = value;

                if (_value.CompareTo(m_minValue) < 0)
                {
                    Value = m_minValue;
                }
            }
        }
    }
}
