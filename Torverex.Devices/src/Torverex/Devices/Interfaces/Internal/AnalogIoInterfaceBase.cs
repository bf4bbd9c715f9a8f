/*
 * Abstract base for analog I/O interfaces: it binds a system device to its live device, fixes the
 * input count, and gives subclasses protected hooks to raise the analog value and digital slot
 * events. The repository calls UpdateFromBusInterface when a bus attribute changes; subclasses
 * override it along with the abstract refresh and read methods.
 */
using System;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.AnalogIo;
using Torverex.Devices.Interfaces.AnalogIo.Topology;
using Torverex.Devices.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Structs;
using SympholightCore.TiUsb.Interop;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;

namespace Torverex.Devices.Interfaces.Internal
{
    internal abstract class AnalogIoInterfaceBase : IAnalogIoInterface
    {
        public event EventHandler<AnalogValuesChangedEventArgs> AnalogValuesChanged;

        public event EventHandler<DigitalSlotValueChangedEventArgs> DigitalSlotValueChanged;

        private readonly ISystemDevice _device;

        private readonly LiveDevice _liveInterface;

        private readonly int _numberOfInputs;

        protected AnalogIoInterfaceBase(ISystemDevice device, LiveDevice liveInterface)
        {
            _device = device;
            _liveInterface = liveInterface;
            // The count is taken once here, so analog input bus interfaces added to or removed
            // from the device later do not change InputCount.
            _numberOfInputs = device.GetInterfaces(AnalogInputBusInterface.Type).Count;
        }

        public ISystemDevice Device => _device;

        /// <summary>
        /// Explicit implementation, so the interface member returns the same object as the typed
        /// LiveInterface property.
        /// </summary>
        Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterface.LiveInterface => LiveInterface;
        public LiveDevice LiveInterface => _liveInterface;

        public int InputCount => _numberOfInputs;
        public abstract void RefreshInputs();

        public abstract int[] GetCurrentAnalogValues();

        /// <summary>
        /// Does nothing by default; slot is the index among the device's analog input bus
        /// interfaces.
        /// </summary>
        public virtual void UpdateFromBusInterface(int slot, BusInterface busInterface)
        {
        }
        protected virtual void OnAnalogValuesChanged(AnalogValuesChangedEventArgs e)
        {
            AnalogValuesChanged?.Invoke(this, e);
        }

        protected virtual void OnDigitalSlotValueChanged(DigitalSlotValueChangedEventArgs e)
        {
            DigitalSlotValueChanged?.Invoke(this, e);
        }
    }
}
