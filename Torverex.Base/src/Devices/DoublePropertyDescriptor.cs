using System;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Base.Devices
{
    /// <summary>
    /// Implements a property descriptor to describe a double value.
    /// </summary>
    public sealed class DoublePropertyDescriptor : PropertyDescriptor<Double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoublePropertyDescriptor"/> class.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <param name="propertyAccess">The property access.</param>
        /// <param name="isPersistent">Is the property persistent?</param>
        /// <param name="description">The description.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="minValue">The min value.</param>
        /// <param name="maxValue">The max value.</param>
        public DoublePropertyDescriptor(
            string displayName,
            PropertyAccess propertyAccess,
            bool isPersistent,
            string description = null,
            Double initialValue = 0,
            Double minValue = Double.MinValue,
            Double maxValue = Double.MaxValue)
            : base(displayName, propertyAccess, isPersistent, description, initialValue)
        {
            // The limits are not checked against each other or against initialValue; the accessor
            // clamps values when they are set.
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        /// <summary>
        /// The min value.
        /// </summary>
        private readonly Double minValue;

        /// <summary>
        /// The max value.
        /// </summary>
        private readonly Double maxValue;

        /// <summary>
        /// Gets the min value.
        /// </summary>
        public Double MinValue
        {
            get { return minValue; }
        }

        /// <summary>
        /// Gets the max value.
        /// </summary>
        public Double MaxValue
        {
            get { return maxValue; }
        }

        /// <summary>
        /// Gets a new accessor for the descriptor.
        /// </summary>
        /// <returns>A new accessor for the descriptor.</returns>
        public override PropertyAccessorBase GetAccessor()
        {
            // Each call makes a new accessor, so every configuration that registers this
            // descriptor gets its own value.
            return new DoublePropertyAccessor(this);
        }
    }
}
