using System;

namespace Torverex.Base.Devices
{
    /// <summary>
    /// Provides a general-purpose descriptor of a device property.
    /// </summary>
    /// <typeparam name="TValueType">The type of the property value.</typeparam>
    public class PropertyDescriptor<TValueType> : PropertyDescriptorBase
    {
        /// <summary>
        /// Set once in the constructor and never changed, so every device instance built from this
        /// descriptor starts from the same value.
        /// </summary>
        private readonly TValueType _initialValue;

        /// <summary>
        /// Initializes a new <see cref="PropertyDescriptor{TValueType}"/> instance.
        /// </summary>
        /// <param name="displayName">The display name of the device property.</param>
        /// <param name="propertyAccess"><see cref="PropertyAccess"/> authorization for this device property.</param>
        /// <param name="isPersistent">True if this property should record and restore its value between device sessions; false otherwise.</param>
        /// <param name="description">Optional description of this device property.</param>
        /// <param name="initialValue">The initial value of this device property when an instance of the owning device is first instantiated.</param>
        public PropertyDescriptor(string displayName, PropertyAccess propertyAccess, bool isPersistent, string description = null, TValueType initialValue = default(TValueType))
            : base(displayName, typeof (TValueType), propertyAccess, isPersistent, description)
        {
            _initialValue = initialValue;
        }

        /// <summary>
        /// Gets the initial value of this device property when an instance of the owning device is first instantiated.
        /// <remarks>This value is meaningful only if the property's <see cref="PropertyDescriptorBase.PropertyAccess"/> includes <see cref="PropertyAccess.Read"/>.</remarks>
        /// </summary>
        public TValueType InitialValue
        {
            get { return _initialValue; }
        }

        /// <summary>
        /// Hashes only the identifier. This stays consistent with Equals, because two equal
        /// descriptors always share an identifier.
        /// </summary>
        public override int GetHashCode()
        {
            return Identifier.GetHashCode();
        }

        /// <summary>
        /// The static object.Equals call compares initial values even when one or both are null.
        /// IsPersistent and Description are left out, so descriptors differing only in those still
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            PropertyDescriptor<TValueType> that = obj as PropertyDescriptor<TValueType>;
            return that != null && Identifier.Equals(that.Identifier) && ValueType == that.ValueType && PropertyAccess == that.PropertyAccess && Equals(InitialValue, that.InitialValue);
        }

        /// <summary>
        /// Each descriptor type returns a builder that matches it. Subclasses with extra state
        /// override this so that state is carried into the builder.
        /// </summary>
        internal override PropertyDescriptorBuilderBase GetBuilderInstance()
        {
            return new PropertyDescriptorBuilder<TValueType>(this);
        }
    }
}
