/*
 * Keeps a configuration's only writable name property in step with a LiveDevice. The constructor
 * copies the device's current name and subscribes to its name changes, each change rewrites the
 * property, and Dispose detaches the handler.
 */
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.DeviceManagement;

namespace Torverex.Devices.Interfaces {
    public sealed class DefaultDeviceConfiguration : DeviceConfiguration {
        private readonly LiveDevice _device;
        private bool _disposed;

        public DefaultDeviceConfiguration(LiveDevice device, StringPropertyDescriptor nameProperty)
            : base(nameProperty) {
            // The name property is registered before its first value is set from the device.
            this.RegisterProperty(this.NameProperty);

            this._device = device;
            this.SetPropertyValueInternal(this.NameProperty, this._device.Name);

            // The subscription is held until Dispose, and until then the device's event keeps this
            // configuration reachable and updating.
            this._device.DeviceNameChanged += this.HandleDeviceNameChanged;
        }

        public void Dispose() {
            // A second Dispose returns here, so the handler is removed only once.
            if (this._disposed) {
                return;
            }

            this._device.DeviceNameChanged -= this.HandleDeviceNameChanged;

            this._disposed = true;
        }

        public override bool CanWrite(PropertyDescriptorBase descriptor) {
            return ReferenceEquals(descriptor, this.NameProperty);
        }

        public override void StartSaveConfiguration() {
            // Not necessary due to handling device name change
        }

        private void HandleDeviceNameChanged(object sender, ValueChangedEventArgs<string> e) {
            this.SetPropertyValueInternal(this.NameProperty, e.NewValue);
        }
    }
}
