using System;

namespace Torverex.Contracts.Internal.Devices
{
    /// <summary>
    /// This class represents a value get and update interface for rendering parameters of type <see cref="String"/>.
    /// </summary>
    public class StringPropertyDescriptor : PropertyDescriptor<string>
    {
        #region Fields

        /// <summary>
        /// Null means no length limit; enforced by StringPropertyAccessor when a value is set.
        /// </summary>
        private readonly int? _maxLength;

        #endregion

        #region CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="StringPropertyDescriptor"/> class.
        /// </summary>
        /// <param name="identifier">Display name of the property.</param>
        /// <param name="propertyAccess">The <see cref="PropertyAccess"/> of this property.</param>
        /// <param name="isPersistent">A value indicating whether this property gets stored persistent.</param>
        /// <param name="description">A short description of what the property does.</param>
        /// <param name="initialValue">The initial value of the property.</param>
        /// <param name="maxLength">The maximum length of the property.</param>
        public StringPropertyDescriptor( string identifier, PropertyAccess propertyAccess, bool isPersistent,
                                         string description, string initialValue = null, 
                                         int? maxLength = null ) 
            : base(identifier, propertyAccess, isPersistent, description, initialValue)
        {
            // Not validated; a negative value makes the accessor's Substring call throw for any
            // non-null value.
            _maxLength = maxLength; 
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the constraints of the the string property.
        /// </summary>
        public int? MaxLength
        {
            get
            {
                return _maxLength;
            }
        }

        #endregion

        #region Overrides of PropertyDescriptorBase

        /// <summary>
        /// Returns an instance of the specialized <see cref="StringPropertyAccessor" />
        /// as rendering environment dependent parameter.
        /// </summary>
        /// <returns>A correct accessor for use with the described parameter.</returns>
        /// <remarks>
        /// Use this method to create accessors for reading and updating the property value.
        /// </remarks>
        public override PropertyAccessorBase GetAccessor()
        {
            // Returns the string accessor so that MaxLength is enforced on every assignment.
            return new StringPropertyAccessor(this);
        }

        #endregion
    }
}
