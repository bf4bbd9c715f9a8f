/*
 * Mirrors a live device's name into a configuration with one registered, writable property: the
 * constructor seeds it from the device's current name and subscribes so each rename updates it,
 * and Dispose unsubscribes.
 */
using System;
using Torverex.Base.Devices;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;

namespace Torverex.Devices.DeviceManagement
{
	internal sealed class NameOnlyDeviceConfiguration : DeviceConfiguration
    {
        private readonly LiveDevice _liveDevice;
        private bool _isDisposed;

        public NameOnlyDeviceConfiguration(LiveDevice liveDevice, StringPropertyDescriptor nameDescriptor)
            : base(nameDescriptor)
        {
            RegisterProperty(NameProperty);

            _liveDevice = liveDevice;
            SetPropertyValueInternal(NameProperty, _liveDevice.Name);
            _liveDevice.DeviceNameChanged += _liveDeviceNameChanged;
        }

        public void Dispose()
        {
            // A second call returns here, so the handler is removed only once.
            if (_isDisposed)
                return;
            _liveDevice.DeviceNameChanged -= _liveDeviceNameChanged;
            _isDisposed = true;
        }

        public override Boolean CanWrite(PropertyDescriptorBase descriptor)
        {
            // Compared by reference, so only that exact descriptor instance is writable; an equal
            // but distinct descriptor yields false.
            if (ReferenceEquals(descriptor, NameProperty)) return true;

            return false;
        }

        public override void StartSaveConfiguration()
        {
        }

        private void _liveDeviceNameChanged(Object sender, ValueChangedEventArgs<String> e)
        {
            SetPropertyValueInternal(NameProperty, e.NewValue);
        }
    }
}
