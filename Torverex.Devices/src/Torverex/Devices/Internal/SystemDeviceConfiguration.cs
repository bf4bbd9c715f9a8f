/*
 * Holds a Name property in step with a system device. It registers the property, seeds it with the
 * device's current name and then listens to attribute changes on the device's model. Only a change
 * to this device's own name attribute updates the property. Dispose removes the handler once;
 * later calls do nothing.
 */
using System;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Configuration.Attributes;

namespace Torverex.Devices.Internal
{
    internal sealed class SystemDeviceConfiguration : DeviceConfiguration, IDisposable
    {
        private readonly ISystemDevice device;
        private bool disposed;
        public SystemDeviceConfiguration(ISystemDevice systemDevice, StringPropertyDescriptor nameDescriptorBase)
                : base(nameDescriptorBase)
        {
            RegisterProperty(NameProperty);

            device = systemDevice;

            SetPropertyValueInternal(NameProperty, device.Name);

            device.Model.AttributeChanged += OnAttributeChanged;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            device.Model.AttributeChanged -= OnAttributeChanged;

            disposed = true;
        }

        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            // Any non-zero access value except read-only counts as writable.
            return descriptor.PropertyAccess != 0 && descriptor.PropertyAccess != PropertyAccess.ReadOnly;
        }

        /// <summary>
        /// Intentionally empty: this configuration has nothing to persist on save.
        /// </summary>
        public override void StartSaveConfiguration()
        {
        }

        private void OnAttributeChanged(object sender, AttributeEventArgs e)
        {
            // The model-wide event reports every device. Checking both the name descriptor and the
            // owner reference ignores renames of other devices. The cast assumes the name
            // attribute is a StringAttribute.
            if (e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor && (e.Attribute.Owner == device))
            {
                SetPropertyValueInternal(NameProperty, ((StringAttribute)e.Attribute).Value);
            }
        }
    }
}
