using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Base.Devices
{
    /// <summary>
    /// Implements a device property collection.
    /// </summary>
    public abstract class DeviceConfiguration : IDeviceConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConfiguration"/> class.
        /// </summary>
        /// <param name="nameProperty">The name property.</param>
        protected DeviceConfiguration(
            StringPropertyDescriptor nameProperty = null)
        {
            // A null name property is kept as null; this constructor does not fall back to
            // DefaultNameProperty.
            this.nameProperty = nameProperty;
        }

        /// <summary>
        /// The default name property.
        /// </summary>
        public static StringPropertyDescriptor DefaultNameProperty =
            new StringPropertyDescriptor(
                "Gerätename",
                PropertyAccess.ReadWritePersistent,
                true,
                "Name des Gerätes.",
                string.Empty,
                null);

        /// <summary>
        /// Gets the default name property.
        /// </summary>
        /// <returns>StringPropertyDescriptor</returns>
        public static StringPropertyDescriptor GetDefaultNameProperty()
        {
            // Every caller gets the same shared instance, so it can serve as a dictionary key
            // across configurations.
            return DefaultNameProperty;
        }

        /// <summary>
        /// The name property.
        /// </summary>
        private readonly StringPropertyDescriptor nameProperty;

        /// <summary>
        /// The dictionary.
        /// </summary>
        private readonly Dictionary<PropertyDescriptorBase, PropertyAccessorBase> dictionary =
            new Dictionary<PropertyDescriptorBase, PropertyAccessorBase>();

        /// <summary>
        /// The is dirty flag.
        /// </summary>
        private bool isDirty = false;

        /// <summary>
        /// Gets the name property.
        /// </summary>
        public StringPropertyDescriptor NameProperty
        {
            get { return nameProperty; }
        }

        /// <summary>
        /// Gets a value indicating whether this element is dirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return isDirty;
            }
            private set
            {
                isDirty = value;
            }
        }

        /// <summary>
        /// The changed event.
        /// </summary>
        private EventHandler<ValueEventArgs<PropertyDescriptorBase>> changed;

        /// <summary>
        /// Event raised when a property has changed.
        /// </summary>
        public event EventHandler<ValueEventArgs<PropertyDescriptorBase>> Changed
        {
            add { changed += value; }
            remove { changed -= value; }
        }

        /// <summary>
        /// The save finished event.
        /// </summary>
        private EventHandler<ValueEventArgs<bool>> saveFinished;

        /// <summary>
        /// Event raised when saving should be finished.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished
        {
            add { saveFinished += value; }
            remove { saveFinished -= value; }
        }

        /// <summary>
        /// Returns an enumerable object for iterating through all property descriptors.
        /// </summary>
        /// <returns>IEnumerable[PropertyDescriptorBase]</returns>
        public IEnumerable<PropertyDescriptorBase> GetProperties()
        {
            // The live key collection is returned, so registering a property while a caller
            // enumerates it makes that enumeration throw.
            return dictionary.Keys;
        }

        /// <summary>
        /// Determines whether this instance has property the specified descriptor.
        /// </summary>
        /// <param name="descriptor">The property descriptor.</param>
        /// <returns>true if this instance has property the specified descriptor; otherwise, false.</returns>
        public bool HasProperty(PropertyDescriptorBase descriptor)
        {
            // Lookup uses the descriptor's own equality, which is reference equality unless the
            // descriptor overrides it.
            return dictionary.ContainsKey(descriptor);
        }

        /// <summary>
        /// Determines whether the property is dirty.
        /// </summary>
        /// <param name="descriptor">The property descriptor.</param>
        /// <returns>true if the property is dirty; otherwise, false.</returns>
        public bool IsPropertyDirty(PropertyDescriptorBase descriptor)
        {
            // Both a null and an unregistered descriptor throw here, unlike GetProperty, which
            // returns null for an unknown one.
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            PropertyAccessorBase accessor;

            if (!dictionary.TryGetValue(descriptor, out accessor))
            {
                throw new ArgumentException("Die Eigenschaft 'descriptor' konnte nicht gefunden werden.");
            }

            return accessor.IsDirty;
        }

        /// <summary>
        /// Sets whether the property is dirty.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="isDirty">true if the property is dirty; otherwise, false.</param>
        public void SetIsPropertyDirty(PropertyDescriptorBase descriptor, bool isDirty)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            PropertyAccessorBase accessor;

            if (!dictionary.TryGetValue(descriptor, out accessor))
            {
                throw new ArgumentException("Die Eigenschaft 'descriptor' konnte nicht gefunden werden.");
            }

            // Only the property flag changes; the configuration-wide IsDirty is left as it is.
            accessor.IsDirty = isDirty;
        }

        /// <summary>
        /// Gets the descriptor property accessor.
        /// </summary>
        /// <param name="descriptor">The property descriptor.</param>
        /// <returns>PropertyAccessorBase</returns>
        public PropertyAccessorBase GetProperty(PropertyDescriptorBase descriptor)
        {
            // Null still throws, but an unregistered descriptor gives null instead of an
            // exception.
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            PropertyAccessorBase accessor;

            if (!dictionary.TryGetValue(descriptor, out accessor))
            {
                return null;
            }

            return accessor;
        }

        /// <summary>
        /// Gets the descriptor property value.
        /// </summary>
        /// <typeparam name="TValueType">The type of the value type.</typeparam>
        /// <param name="descriptor">The property descriptor.</param>
        /// <returns>TValueType</returns>
        /// <exception cref="System.ArgumentNullException">descriptor</exception>
        public TValueType GetPropertyValue<TValueType>(PropertyDescriptor<TValueType> descriptor)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            // Only ReadOnly and ReadWritePersistent can be read here; any other access value,
            // ReadWriteTransient for example, throws even though it can be written.
            if (descriptor.PropertyAccess != PropertyAccess.ReadOnly &&
                descriptor.PropertyAccess != PropertyAccess.ReadWritePersistent)
            {
                throw new ArgumentException("Es können nur Lese-Eigenschaften gelesen werden.");
            }

            PropertyAccessorBase accessor;

            if (!dictionary.TryGetValue(descriptor, out accessor))
            {
                throw new ArgumentException("Die Eigenschaft 'descriptor' konnte nicht gefunden werden.");
            }

            // The accessor must be exactly the typed accessor for TValueType; a mismatch is
            // reported instead of failing in the cast below.
            if (!(accessor is PropertyAccessor<TValueType>))
            {
                throw new ArgumentException("Die Eigenschaft band nicht an den richtigen Typ.");
            }

            PropertyAccessor<TValueType> tAccessor = (PropertyAccessor<TValueType>)accessor;

            return tAccessor.Value;
        }

        /// <summary>
        /// Gets the descriptor property value.
        /// </summary>
        /// <typeparam name="TValueType">The type of the value type.</typeparam>
        /// <param name="descriptor">The property descriptor.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>TValueType</returns>
        public TValueType GetPropertyValueOrDefault<TValueType>(PropertyDescriptor<TValueType> descriptor, TValueType defaultValue)
        {
            // This mirrors GetPropertyValue, but every failure gives defaultValue instead of
            // throwing: null, a non-readable access value, an unknown descriptor or a wrong
            // accessor type.
            if (descriptor == null)
            {
                return defaultValue;
            }

            if (descriptor.PropertyAccess != PropertyAccess.ReadOnly &&
                descriptor.PropertyAccess != PropertyAccess.ReadWritePersistent)
            {
                return defaultValue;
            }

            PropertyAccessorBase accessor;

            if (!dictionary.TryGetValue(descriptor, out accessor))
            {
                return defaultValue;
            }

            if (!(accessor is PropertyAccessor<TValueType>))
            {
                return defaultValue;
            }

            PropertyAccessor<TValueType> tAccessor = (PropertyAccessor<TValueType>)accessor;

            return tAccessor.Value;
        }

        /// <summary>
        /// Sets the descriptor property value.
        /// </summary>
        /// <typeparam name="TValueType">The type of the value type.</typeparam>
        /// <param name="descriptor">The property descriptor.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">descriptor</exception>
        public void SetPropertyValue<TValueType>(PropertyDescriptor<TValueType> descriptor, TValueType value)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            // CanWrite is virtual, so a derived configuration can widen or narrow what counts as
            // writable.
            if (!this.CanWrite(descriptor))
            {
                throw new ArgumentException("Es können nur Schreib-Eigenschaften geschrieben werden.");
            }

            PropertyAccessorBase accessor;

            if (!dictionary.TryGetValue(descriptor, out accessor))
            {
                throw new ArgumentException("Die Eigenschaft 'descriptor' konnte nicht gefunden werden.");
            }

            if (!(accessor is PropertyAccessor<TValueType>))
            {
                throw new ArgumentException("Die Eigenschaft band nicht an den richtigen Typ.");
            }

            // Writing an equal value changes nothing and marks nothing dirty. The accessor may
            // clamp the value it stores, yet any change still sets both flags.
            if (!object.Equals(((PropertyAccessor<TValueType>)accessor).Value, value))
            {
                ((PropertyAccessor<TValueType>)accessor).Value = value;

                // The property flag and the configuration flag are both set. Changed is not raised
                // here; only the internal setter raises it.
                accessor.IsDirty = true;
                this.IsDirty = true;
            }
        }

        #region IDeviceConfiguration Members

        /// <summary>
        /// Determines whether the descriptor property can write.
        /// </summary>
        /// <param name="descriptor">The property descriptor.</param>
        /// <returns>true if the specified descriptor property can write; otherwise, false.</returns>
        public virtual bool CanWrite(PropertyDescriptorBase descriptor)
        {
            // ReadOnly, and any other access value, makes this false, as does a null descriptor.
            return descriptor != null &&
                   (descriptor.PropertyAccess == PropertyAccess.ReadWriteTransient ||
                    descriptor.PropertyAccess == PropertyAccess.ReadWritePersistent);
        }

        /// <summary>
        /// Starts the saving of a device configuration.
        /// </summary>
        public abstract void StartSaveConfiguration();

        #endregion

        /// <summary>
        /// Fires the save finished event.
        /// </summary>
        /// <param name="success">The success.</param>
        protected void FireSaveFinished(bool success)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // check and the call cannot cause a null call.
            var handler = saveFinished;
            if (handler != null)
            {
                handler(this, new ValueEventArgs<bool>(success));
            }
        }

        /// <summary>
        /// Registers a property with this instance.
        /// </summary>
        /// <typeparam name="TValueType">The type of the value type.</typeparam>
        /// <param name="descriptor">The descriptor.</param>
        protected void RegisterProperty<TValueType>(PropertyDescriptor<TValueType> descriptor)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            // A descriptor can be registered only once per configuration; a second try throws
            // instead of replacing its accessor.
            if (dictionary.ContainsKey(descriptor))
            {
                throw new ArgumentException("Die Eigenschaft 'descriptor' gibt es bereits.");
            }

            // Each registration gets a fresh accessor from the descriptor, starting at its initial
            // value, so configurations never share stored values.
            PropertyAccessorBase accessor = descriptor.GetAccessor();

            dictionary[descriptor] = accessor;
        }

        /// <summary>
        /// Sets an internal value of the descriptor property. Internal values are ignoring the save state.
        /// </summary>
        /// <typeparam name="TValueType">The type of the value type.</typeparam>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="value">The value.</param>
        protected void SetPropertyValueInternal<TValueType>(PropertyDescriptor<TValueType> descriptor, TValueType value)
        {
            // A null descriptor is not checked here; it reaches Dictionary.TryGetValue, which
            // throws ArgumentNullException.
            PropertyAccessorBase accessor;

            if (!dictionary.TryGetValue(descriptor, out accessor))
            {
                throw new ArgumentException("Die Eigenschaft 'descriptor' konnte nicht gefunden werden.");
            }

            if (!(accessor is PropertyAccessor<TValueType>))
            {
                throw new ArgumentException("Die Eigenschaft band nicht an den richtigen Typ.");
            }

            // A property with unsaved user edits keeps its value: the internal update is dropped
            // so it cannot overwrite the pending change.
            if (accessor.IsDirty)
            {
                return;
            }

            if (!object.Equals(((PropertyAccessor<TValueType>)accessor).Value, value))
            {
                ((PropertyAccessor<TValueType>)accessor).Value = value;

                // Changed is raised only for internal updates that really change the value.
                // Neither dirty flag is touched, so the value does not count as unsaved.
                this.FireChanged(descriptor);
            }
        }

        /// <summary>
        /// Sets the property dirty flag.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="isDirty">The is dirty.</param>
        protected void SetPropertyDirtyFlag(PropertyDescriptorBase descriptor, bool isDirty)
        {
            // Like SetIsPropertyDirty, but it skips the null check, so a null descriptor throws
            // from the dictionary instead.
            PropertyAccessorBase accessor;

            if (!dictionary.TryGetValue(descriptor, out accessor))
            {
                throw new ArgumentException("Die Eigenschaft 'descriptor' konnte nicht gefunden werden.");
            }

            accessor.IsDirty = isDirty;
        }

        /// <summary>
        /// Fires the changed.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        protected void FireChanged(PropertyDescriptorBase descriptor)
        {
            var handler = changed;
            if (handler != null)
            {
                handler(this, new ValueEventArgs<PropertyDescriptorBase>(descriptor));
            }
        }
    }
}
