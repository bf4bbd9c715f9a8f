using System;
using System.Reflection;

namespace Torverex.Base.Devices
{
    /// <summary>
    /// Provides a descriptor of a device property for use in building a <see cref="DeviceTypeDescriptor"/>.
    /// </summary>
    public abstract class PropertyDescriptorBase
    {
        private readonly string _displayName;
        private readonly Type _valueType;
        private readonly PropertyAccess _propertyAccess;
        private readonly bool _isPersistent;
        private readonly string _description;

        /// <summary>
        /// Implemented by each concrete descriptor to return a builder seeded from this
        /// descriptor's values.
        /// </summary>
        internal abstract PropertyDescriptorBuilderBase GetBuilderInstance();

        /// <summary>
        /// Initializes a new <see cref="PropertyDescriptorBase"/> instance.
        /// </summary>
        /// <param name="displayName">The display name of the device property.</param>
        /// <param name="valueType">The type of the property's value.</param>
        /// <param name="propertyAccess"><see cref="Base.Devices.PropertyAccess"/> authorization for this device property.</param>
        /// <param name="isPersistent">True if this property should record and restore its value between device sessions; false otherwise.</param>
        /// <param name="description">Optional description of this device property.</param>
        /// <exception cref="ArgumentNullException"><paramref name="displayName"/> is null.</exception>
        protected PropertyDescriptorBase(string displayName, Type valueType, PropertyAccess propertyAccess, bool isPersistent, string description)
        {
            // Only the display name is checked for null. It becomes the Identifier, which
            // GetHashCode, Equals and ToString all dereference.
            if (displayName == null) throw new ArgumentNullException("displayName");
            _displayName = displayName;
            _valueType = valueType;
            _propertyAccess = propertyAccess;
            _isPersistent = isPersistent;
            _description = description;
        }

        /// <summary>
        /// Gets the unique identifier of the device property.  For Common Language Runtime (CLR) device classes, this is the underlying <see cref="PropertyInfo.Name"/>.
        /// </summary>
        public string Identifier
        {
            // The identifier and the display name are the same stored value, so renaming one
            // renames the other.
            get { return _displayName; }
        }

        /// <summary>
        /// Gets the type of the device property's value.  For Common Language Runtime (CLR) device classes, this is the underlying <see cref="PropertyInfo.PropertyType"/>.
        /// </summary>
        public Type ValueType
        {
            get { return _valueType; }
        }

        /// <summary>
        /// Gets the <see cref="Base.Devices.PropertyAccess"/> authorization for the device property.
        /// </summary>
        public PropertyAccess PropertyAccess
        {
            get { return _propertyAccess; }
        }

        /// <summary>
        /// Gets a value indicating whether the device property should record and restore its value between device sessions.
        /// </summary>
        public bool IsPersistent
        {
            get { return _isPersistent; }
        }

        /// <summary>
        /// Gets an optional description of the device property.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Hashes only the identifier, which Equals also requires to match, so equal descriptors
        /// always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Identifier.GetHashCode();
        }

        /// <summary>
        /// Equality needs the same identifier, value type and access. Persistence and description
        /// are not compared, so two descriptors differing only in those count as duplicates in
        /// hashed collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            PropertyDescriptorBase that = obj as PropertyDescriptorBase;
            return that != null && Identifier.Equals(that.Identifier) && ValueType == that.ValueType && PropertyAccess == that.PropertyAccess;
        }

        public override string ToString()
        {
            // The doubled braces escape to a literal "{}", giving output such as "String
            // Brightness {}".
            return $"{ValueType.Name} {Identifier} {{}}";
        }
    }
}
