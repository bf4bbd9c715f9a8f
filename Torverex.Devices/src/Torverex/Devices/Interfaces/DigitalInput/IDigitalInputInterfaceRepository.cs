/*
 * Wraps a system device and its live counterpart as a digital input interface. The input count is
 * fixed at construction from the device's digital-input bus interfaces, while Bitmask is read
 * fresh on every access from the live device configuration. The change event can be raised only
 * through the protected OnDigitalInputChanged, so raising it is left to derived classes. The
 * repository only forwards its dependencies to its base class.
 */
using System;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces.DigitalInput.Topology;

namespace Torverex.Devices.Interfaces.DigitalInput
{
    /// <summary>
    /// Digital input interface of a device, reading the input states from the live device configuration.
    /// </summary>
    internal class DigitalInputInterface : IDigitalInputInterface
    {
        /// <summary>
        /// Compared ordinally, so case-sensitively. A property counts only if it is also
        /// byte-typed.
        /// </summary>
        private const string BitmaskPropertyIdentifier = "bitmask";

        private readonly ISystemDevice _device;
        private readonly ILiveDevice _liveInterface;
        private readonly int _inputCount;

        /// <summary>
        /// Protected, so only derived classes can create instances.
        /// </summary>
        protected DigitalInputInterface(ISystemDevice device, ILiveDevice liveInterface)
        {
            _device = device;
            _liveInterface = liveInterface;
            // Counted once. For example, a device with three digital-input bus interfaces gives
            // InputCount 3, and later topology changes are not seen.
            _inputCount = device.GetInterfaces(DigitalInputBusInterface.Type).Count;
        }

        public ISystemDevice Device
        {
            get { return _device; }
        }

        public ILiveDevice LiveInterface
        {
            get { return _liveInterface; }
        }

        public int InputCount
        {
            get { return _inputCount; }
        }

        public int Bitmask
        {
            get
            {
                var configuration = LiveInterface.DeviceConfiguration;
                // A missing configuration reads as 0, which is the same value as all inputs clear.
                if (configuration == null)
                    return 0;

                // The first matching property wins. The byte is widened to int, so the result
                // stays within 0 to 255.
                foreach (PropertyDescriptorBase property in configuration.GetProperties())
                {
                    var byteProperty = property as PropertyDescriptor<byte>;
                    if (byteProperty != null && string.Equals(property.Identifier, BitmaskPropertyIdentifier, StringComparison.Ordinal))
                        return configuration.GetPropertyValue<byte>(byteProperty);
                }
                // No matching property also yields 0.
                return 0;
            }
        }

        public event EventHandler<DigitalInputChangedEventArgs> DigitalInputChanged;

        protected virtual void OnDigitalInputChanged(DigitalInputChangedEventArgs e)
        {
            // The null-conditional call skips raising the event when there are no subscribers.
            DigitalInputChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Repository of the digital input interfaces.
    /// </summary>
    internal sealed class DigitalInputInterfaceRepository : FunctionalInterfaceRepositoryBase<IDigitalInputInterface>, IDigitalInputInterfaceRepository
    {
        public DigitalInputInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider)
            : base(systemModel, devicesManager, interfaceProvider)
        {
        }
    }
}
