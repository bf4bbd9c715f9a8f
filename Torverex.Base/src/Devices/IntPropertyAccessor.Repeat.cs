using System;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Base.Devices
{
    /// <summary>
    /// Implements a property accessor to access a integer value.
    /// </summary>
    internal sealed class IntPropertyAccessor : PropertyAccessor<Int32>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntPropertyAccessor"/> class.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        public IntPropertyAccessor(PropertyDescriptor<Int32> descriptor)
            : base(descriptor)
        {
            // Store the initial value as actual value.
            Value = descriptor.InitialValue;
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public override Int32 Value
        {
            get { return base.Value; }
            set
            {
                // Limits apply only when the descriptor is an IntPropertyDescriptor; others
                // store any int.
                IntPropertyDescriptor descriptor = this.Descriptor as IntPropertyDescriptor;
                if (descriptor != null)
                {
                    if (value < descriptor.MinValue)
                    {
                        value = descriptor.MinValue;
                    }

                    // Example: with limits 1 and 10, setting 0 stores 1 and setting 42 stores
                    // 10.
                    if (value > descriptor.MaxValue)
                    {
                        value = descriptor.MaxValue;
                    }
                }

                // Setting the value it already holds does nothing.
                if (base.Value != value)
                {
                    base.Value = value;
                }
            }
        }
    }
}
