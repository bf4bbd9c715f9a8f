/*
 * Exposes a network interface's name as the only writable property of a device configuration and
 * keeps it in step with the interface. The constructor fills NameProperty from the interface and
 * subscribes to its DeviceNameChanged event. Dispose removes that subscription once.
 */
using log4net;

using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Network;

namespace Torverex.Devices.Network
{
    internal sealed class NetworkConfiguration : DeviceConfiguration
    {
        private readonly INetworkInterface _networkInterface;
        /// <summary>
        /// Guards Dispose, so a second call does not unsubscribe again.
        /// </summary>
        private bool _disposed;

        public NetworkConfiguration(INetworkInterface networkInterface, StringPropertyDescriptor propertyDescriptor)
          : base(propertyDescriptor)
        {
            RegisterProperty(NameProperty);

            _networkInterface = networkInterface;
            SetPropertyValueInternal(NameProperty, _networkInterface.Name);
            _networkInterface.DeviceNameChanged += RaiseDeviceNameChanged;
        }

        public void Dispose()
        {
            if (_disposed) return;

            _networkInterface.DeviceNameChanged -= RaiseDeviceNameChanged;
            _disposed = true;
        }

        /// <summary>
        /// Compares by reference, so only the exact NameProperty instance is writable; every other
        /// descriptor returns false.
        /// </summary>
        public override bool CanWrite(PropertyDescriptorBase descriptor)
        {
            if (ReferenceEquals(descriptor, NameProperty))
            {
                return true;
            }

            return false;
        }

        public override void StartSaveConfiguration()
        {
        }

        /// <summary>
        /// Copies the interface's new name into NameProperty each time the interface reports a
        /// change.
        /// </summary>
        private void RaiseDeviceNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            SetPropertyValueInternal(NameProperty, e.NewValue);
        }
    }
}
