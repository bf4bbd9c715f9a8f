using System;

namespace Torverex.Contracts.Internal.Devices
{
    /// <summary>
    /// Base class for RenderingParameterDescription.
    /// </summary>
    /// <remarks>
    /// This class contains additional properties that are not type specific.
    /// </remarks>
    public abstract class PropertyDescriptorBase
    {
        #region Fields

        /// <summary>
        /// Filled from the display name and used as the identity key for equality and hashing.
        /// </summary>
        private readonly string _identifier;
        private readonly Type _valueType;
        private readonly PropertyAccess _propertyAccess;
        private readonly string _description;
		private readonly bool _isPersistent;

        #endregion

        #region CTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyDescriptorBase"/> class.
        /// </summary>
        /// <param name="displayName">Display name of the rendering parameter.</param>
        /// <param name="valueType">The actual value type of the rendering parameter.</param>
        /// <param name="propertyAccess">The <see cref="PropertyAccess"/> of this rendering parameter.</param>
        /// <param name="isPersistent">A value indicating whether this property gets stored in persistent memory.</param>
        /// <param name="description">A short description of what the rendering parameter does.</param>
        protected PropertyDescriptorBase( string displayName, Type valueType, PropertyAccess propertyAccess,
			bool isPersistent, string description )
        {
            // Identity depends on this name, and GetHashCode and Equals call it without a null
            // check, so a null name is rejected here.
            if (displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }

            _identifier = displayName;
            // May be null; ToString would then throw when reading ValueType.Name.
            _valueType = valueType;
            _propertyAccess = propertyAccess;
            // Optional and left null when not given; it takes no part in equality.
            _description = description;
			// Persistence takes no part in equality, so descriptors that differ only in
			// persistence are equal.
			_isPersistent = isPersistent;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the identifier of the related rendering parameter.
        /// </summary>
        public string Identifier
        {
            get
            {
                return _identifier;
            }
        }

        /// <summary>
        /// Gets the value type of the related rendering parameter.
        /// </summary>
        /// <value>
        ///  The value type of the related rendering parameter.
        /// </value>
        public Type ValueType
        {
            get
            {
                return _valueType;
            }
        }

        /// <summary>
        /// Gets the read/write specification of the related rendering parameter.
        /// </summary>
        /// <value>
        /// The read/write specification of the related rendering parameter.
        /// </value>
        public PropertyAccess PropertyAccess
        {
            get
            {
                return _propertyAccess;
            }
        }

		/// <summary>
		/// Gets a value indicating whether this property gets saved in the file system.
		/// </summary>
		public bool IsPersistent
		{
			get 
			{
				return _isPersistent;
			}
		}

        /// <summary>
        /// Gets the user readable description of the related rendering parameter.
        /// </summary>
        /// <value>
        /// The user readable description of the related rendering parameter.
        /// </value>
        public string Description
        {
            get
            {
                return _description;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets an instance of a correctly configured and specialized basic accessor based on
        /// <see cref="PropertyAccessorBase" /> for use as rendering environment dependent parameter.
        /// </summary>
        /// <returns>A correct accessor for use with the described parameter.</returns>
        /// <remarks>
        /// Use this method to access and configure rendering parameters while using the rendering
        /// algorithm. Ensure correct disposal.
        /// </remarks>
        public abstract PropertyAccessorBase GetAccessor();

        /// <summary>
        /// Serves as the default hash function. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="PropertyDescriptorBase"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals: only the identifier is hashed, and equal
            // descriptors share an identifier.
            return _identifier.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified <see cref="Object"/> is equal to the current
        /// <see cref="Object"/>; otherwise, false.
        /// </returns>
        /// <param name="obj">
        /// The <see cref="Object"/> to compare with the current <see cref="Object"/>. 
        /// </param>
        public override bool Equals(Object obj)
        {
            PropertyDescriptorBase other = obj as PropertyDescriptorBase;

            if (other == null) return false;

            // Compares identifier, value type and access mode only; description and persistence
            // are ignored.
            return (_identifier.Equals(other._identifier)
                    && _valueType == other._valueType
                    && _propertyAccess == other._propertyAccess);
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the type and name of this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> containing type and name of this instance.
        /// </returns>
        public override string ToString()
        {
            // For a string property named "Label" this gives "String Label".
            return ValueType.Name + " " + Identifier;
        }

        #endregion
    }
}
