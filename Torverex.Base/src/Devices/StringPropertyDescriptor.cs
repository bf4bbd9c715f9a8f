namespace Torverex.Base.Devices
{
    /// <summary>
    /// Provides a descriptor of a string device property for use in building a <see cref="DeviceTypeDescriptor"/>.
    /// </summary>
    public class StringPropertyDescriptor : PropertyDescriptor<string>
    {
        /// <summary>
        /// Null means no maximum length was given.
        /// </summary>
        private readonly int? _maxLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringPropertyDescriptor"/> class.
        /// </summary>
        /// <param name="identifier">The unique identifier of the device property.</param>
        /// <param name="propertyAccess"><see cref="PropertyAccess"/> authorization for this device property.</param>
        /// <param name="isPersistent">True if this property should record and restore its value between device sessions; false otherwise.</param>
        /// <param name="description">Optional description of this device property.</param>
        /// <param name="initialValue">The initial value of the string when an instance of the owning device is first instantiated.</param>
        /// <param name="maxLength">Specifies the maximum length of the string.  If set, persistent properties of this type will be encoded with this length for database storage rather than using a generic, variable length encoding.</param>
        public StringPropertyDescriptor(string identifier, PropertyAccess propertyAccess, bool isPersistent, string description, string initialValue = null, int? maxLength = null)
            : base(identifier, propertyAccess, isPersistent, description, initialValue)
        {
            // MaxLength is not part of Equals or GetHashCode, because the inherited versions are
            // used. Two string descriptors differing only in maximum length therefore compare
            // equal.
            _maxLength = maxLength;
        }

        /// <summary>
        /// Gets the optional maximum length of the string.  If set, persistent properties of this type will be encoded with this length for database storage rather than using a generic, variable length encoding.
        /// </summary>
        public int? MaxLength
        {
            get { return _maxLength; }
        }

        /// <summary>
        /// Returns the string-specific builder rather than the generic one, so the maximum length
        /// is carried into the builder.
        /// </summary>
        internal override PropertyDescriptorBuilderBase GetBuilderInstance()
        {
            return new StringPropertyDescriptorBuilder(this);
        }
    }
}
