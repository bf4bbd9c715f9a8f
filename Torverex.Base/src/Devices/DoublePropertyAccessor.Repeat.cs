using System;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Base.Devices
{
    /// <summary>
    /// Implements a property accessor to access a double value.
    /// </summary>
    internal sealed class DoublePropertyAccessor : PropertyAccessor<Double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoublePropertyAccessor"/> class.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        public DoublePropertyAccessor(PropertyDescriptor<Double> descriptor)
            : base(descriptor)
        {
            // Store the initial value as actual value.
            Value = descriptor.InitialValue;
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public override Double Value
        {
            get { return base.Value; }
            set
            {
                // Limits apply only when the descriptor is a DoublePropertyDescriptor; any
                // other descriptor stores the value unclamped.
                DoublePropertyDescriptor descriptor = this.Descriptor as DoublePropertyDescriptor;
                if (descriptor != null)
                {
                    if (value < descriptor.MinValue)
                    {
                        value = descriptor.MinValue;
                    }

                    // Example: with limits 0 and 100, setting 150 stores 100 and setting -3
                    // stores 0. The min check runs first, so if MinValue is above MaxValue the
                    // max wins.
                    if (value > descriptor.MaxValue)
                    {
                        value = descriptor.MaxValue;
                    }
                }

                // Differences no larger than Double.Epsilon are ignored, so only clamped values
                // that differ in practice are stored.
                if (Math.Abs(base.Value - value) > Double.Epsilon)
                {
                    base.Value = value;
                }
            }
        }
    }
}
