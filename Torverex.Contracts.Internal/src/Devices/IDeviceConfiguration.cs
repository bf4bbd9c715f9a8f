using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;

namespace Torverex.Contracts.Internal.Devices
{
    /// <summary>
    /// A collection of device properties, each named by its <see cref="PropertyDescriptorBase"/>,
    /// with dirty tracking and saving to the device.
    /// </summary>
    public interface IDeviceConfiguration
    {
        /// <summary>
        /// Gets the descriptor of the name property.
        /// </summary>
        StringPropertyDescriptor NameProperty { get; }

        /// <summary>
        /// Gets a value indicating whether a property was changed since the last save.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Occurs when a property value has changed.
        /// </summary>
        event EventHandler<ValueEventArgs<PropertyDescriptorBase>> Changed;

        /// <summary>
        /// Occurs when a save started by <see cref="StartSaveConfiguration"/> has finished; the value tells whether it succeeded.
        /// </summary>
        event EventHandler<ValueEventArgs<bool>> SaveFinished;

        /// <summary>
        /// Gets the descriptors of all properties.
        /// </summary>
        IEnumerable<PropertyDescriptorBase> GetProperties();

        /// <summary>
        /// Tells whether the configuration holds the property.
        /// </summary>
        bool HasProperty(PropertyDescriptorBase descriptor);

        /// <summary>
        /// Tells whether the property was changed since the last save.
        /// </summary>
        bool IsPropertyDirty(PropertyDescriptorBase descriptor);

        /// <summary>
        /// Sets the dirty flag of the property.
        /// </summary>
        void SetIsPropertyDirty(PropertyDescriptorBase descriptor, bool isDirty);

        /// <summary>
        /// Gets the accessor of the property.
        /// </summary>
        PropertyAccessorBase GetProperty(PropertyDescriptorBase descriptor);

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        TValueType GetPropertyValue<TValueType>(PropertyDescriptor<TValueType> descriptor);

        /// <summary>
        /// Gets the value of the property, or <paramref name="defaultValue"/> where it cannot be read.
        /// </summary>
        TValueType GetPropertyValueOrDefault<TValueType>(PropertyDescriptor<TValueType> descriptor, TValueType defaultValue);

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        void SetPropertyValue<TValueType>(PropertyDescriptor<TValueType> descriptor, TValueType value);

        /// <summary>
        /// Tells whether the property may be written.
        /// </summary>
        bool CanWrite(PropertyDescriptorBase descriptor);

        /// <summary>
        /// Starts saving the configuration to the device; <see cref="SaveFinished"/> reports the end.
        /// </summary>
        void StartSaveConfiguration();
    }
}
