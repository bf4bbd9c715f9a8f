using System;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Base.Devices
{
    /// <summary>
    /// Implements a property descriptor to describe a integer value.
    /// </summary>
    public sealed class IntPropertyDescriptor : PropertyDescriptor<Int32>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntPropertyDescriptor"/> class.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <param name="propertyAccess">The property access.</param>
        /// <param name="isPersistent">Is the property persistent?</param>
        /// <param name="description">The description.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="minValue">The min value.</param>
        /// <param name="maxValue">The max value.</param>
        public IntPropertyDescriptor(
            string displayName,
            PropertyAccess propertyAccess,
            bool isPersistent,
            string description = null,
            Int32 initialValue = 0,
            Int32 minValue = Int32.MinValue,
            Int32 maxValue = Int32.MaxValue)
            : base(displayName, propertyAccess, isPersistent, description, initialValue)
        {
            // minValue and maxValue are not checked against each other; IntPropertyAccessor clamps
            // in the order min, then max.
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        /// <summary>
        /// The min value.
        /// </summary>
        private readonly Int32 minValue;

        /// <summary>
        /// The max value.
        /// </summary>
        private readonly Int32 maxValue;

        /// <summary>
        /// Gets the min value.
        /// </summary>
        public Int32 MinValue
        {
            get { return minValue; }
        }

        /// <summary>
        /// Gets the max value.
        /// </summary>
        public Int32 MaxValue
        {
            get { return maxValue; }
        }

        /// <summary>
        /// Gets a new accessor for the descriptor.
        /// </summary>
        /// <returns>A new accessor for the descriptor.</returns>
        public override PropertyAccessorBase GetAccessor()
        {
            // Every call makes a separate accessor, so state is never shared between
            // configurations.
            return new IntPropertyAccessor(this);
        }
    }
}
