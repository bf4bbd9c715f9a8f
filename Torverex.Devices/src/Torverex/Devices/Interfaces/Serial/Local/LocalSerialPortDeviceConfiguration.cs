/*
 * Exposes a system device's name as a configuration property and keeps it current. The constructor
 * registers the property, seeds it from the device, and subscribes to attribute changes on the
 * device model. The handler copies a new name only when it belongs to this device, and Dispose
 * unsubscribes once.
 */
using System;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;

namespace Torverex.Devices.Interfaces.Serial.Local
{
    internal sealed class LocalSerialPortDeviceConfiguration :
        DeviceConfiguration,
        IDisposable
    {
        private readonly ISystemDevice _device;
        private bool _disposed;

        public LocalSerialPortDeviceConfiguration(
            ISystemDevice device,
            StringPropertyDescriptor nameProperty)
            : base(nameProperty)
        {
            RegisterProperty(NameProperty);
            _device = device;

            // Seeded here because the handler only sees later changes.
            SetPropertyValueInternal(NameProperty, _device.Name);
            _device.Model.AttributeChanged += HandleSystemDeviceAttributeChanged;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _device.Model.AttributeChanged -= HandleSystemDeviceAttributeChanged;
            _disposed = true;
        }

        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            // Every property whose access is specified and not read-only is writable.
            return descriptor.PropertyAccess != PropertyAccess.Unspecified &&
                   descriptor.PropertyAccess != PropertyAccess.ReadOnly;
        }

        /// <summary>
        /// Has no body, so saving writes nothing back.
        /// </summary>
        public override void StartSaveConfiguration()
        {
        }

        private void HandleSystemDeviceAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Changes arrive for the whole device model, so the owner check keeps another device's
            // rename from overwriting this name.
            if (e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor &&
                e.Attribute.Owner == _device)
            {
                SetPropertyValueInternal(NameProperty, ((StringAttribute)e.Attribute).Value);
            }
        }
    }
}
