/*
 * Exposes one system device and its live counterpart as a digital-input interface: the input count
 * is fixed at construction from the device's digital-input bus interfaces, while the bitmask is
 * read from the live configuration on each access. Subclasses report input changes through the
 * protected OnDigitalInputChanged, which raises DigitalInputChanged with this object as sender.
 * The constructor is protected, so instances come only from derived classes.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces.DigitalInput.Topology;

namespace Torverex.Devices.Internals.Interfaces.DigitalInput
{
    internal class DigitalInputInterfaceBase : IDigitalInputInterface
    {
        public static string Label;
        private readonly ISystemDevice device;
        private readonly ILiveDevice liveInterface;
        private readonly int inputCount;
        public event EventHandler<DigitalInputChangedEventArgs> DigitalInputChanged;

        protected DigitalInputInterfaceBase(ISystemDevice systemDevice, ILiveDevice liveDevice)
        {
            device = systemDevice;
            liveInterface = liveDevice;
            // Counted once here, so interfaces added to or removed from the device later do not
            // change InputCount.
            inputCount = systemDevice.GetInterfaces(DigitalInputBusInterface.Type).Count;
        }

        public ISystemDevice Device => device;
        public ILiveDevice LiveInterface => liveInterface;
        public int InputCount => inputCount;

        /// <summary>
        /// Returns the first byte-typed property whose Identifier is exactly "BITMASK" (ordinal,
        /// case-sensitive); a property of another type with that identifier is skipped. With no
        /// configuration or no match the result is 0, the same as an all-clear mask.
        /// </summary>
        public int Bitmask
        {
            get
            {
                var configuration = LiveInterface.DeviceConfiguration;
                if (configuration == null)
                    return 0;
                foreach (var property in configuration.GetProperties())
                {
                    var descriptor = property as Torverex.Contracts.Internal.Devices.PropertyDescriptor<byte>;
                    if (descriptor != null && string.Equals(descriptor.Identifier, "BITMASK", StringComparison.Ordinal))
                        return configuration.GetPropertyValue(descriptor);
                }

                return 0;
            }
        }

        protected virtual void OnDigitalInputChanged(DigitalInputChangedEventArgs e)
        {
            // With no subscribers this does nothing.
            DigitalInputChanged?.Invoke(this, e);
        }
    }
}
