/*
 * Exposes a device's digital inputs as a functional interface. The input count is taken once at
 * construction from the number of digital input bus interfaces on the system device, while the
 * bitmask is read again from the live device's configuration on every access. Only subclasses can
 * construct it, and they report input changes through OnDigitalInputChanged.
 */
using System;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;

namespace Torverex.Devices.Interfaces.DigitalInput
{
    /// <summary>
    /// Implementation of a digital input interface.
    /// </summary>
    internal class DigitalInputInterfaceBase : IDigitalInputInterface
    {
        private const string BitmaskPropDesc = "Bitmask";

        public static string Description;

        private readonly ISystemDevice _device;
        private readonly LiveDevice _liveInterface;
        private readonly int _inputCount;

        public event EventHandler<DigitalInputChangedEventArgs> DigitalInputChanged;

        protected DigitalInputInterfaceBase(ISystemDevice device, LiveDevice liveInterface)
        {
            this._device = device;
            this._liveInterface = liveInterface;
            // Counted once, so InputCount does not follow interfaces added to the device later.
            this._inputCount = device.GetInterfaces(DigitalInputBusInterface.Type).Count;
        }

        public ISystemDevice Device => this._device;

        /// <summary>
        /// Explicit implementation that returns the same LiveDevice through the contract's
        /// ILiveDevice type.
        /// </summary>
        Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterface.LiveInterface => LiveInterface;
        public LiveDevice LiveInterface => this._liveInterface;

        public int InputCount => this._inputCount;

        /// <summary>
        /// Returns the first configuration property that is a byte descriptor with the identifier
        /// "Bitmask" (ordinal comparison), widened to int so the result lies in 0–255; with no
        /// configuration or no such property it returns 0, which looks the same as a stored zero.
        /// </summary>
        public int Bitmask
        {
            get
            {
                var deviceConfig = this.LiveInterface.DeviceConfiguration;

                if (deviceConfig == null)
                {
                    return 0;
                }

                var properties = deviceConfig.GetProperties();

                foreach (var property in properties)
                {
                    if (property is PropertyDescriptor<byte> bitmaskPropDesc &&
                        String.Equals(bitmaskPropDesc.Identifier, BitmaskPropDesc, StringComparison.Ordinal))
                    {
                        return deviceConfig.GetPropertyValue(bitmaskPropDesc);
                    }
                }

                return 0;
            }
        }

        protected virtual void OnDigitalInputChanged(DigitalInputChangedEventArgs e)
        {
            var handler = this.DigitalInputChanged;

            handler?.Invoke(this, e);
        }
    }
}
