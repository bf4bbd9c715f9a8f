/*
 * Describes an analog I/O device with InputCount inputs. It pushes changed analog values and
 * digital slot changes through events, and can also be refreshed or read on demand.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo
{
    public interface IAnalogIoInterface : IFunctionalInterface
    {
        int InputCount { get; }

        event EventHandler<AnalogValuesChangedEventArgs> AnalogValuesChanged;
        event EventHandler<DigitalSlotValueChangedEventArgs> DigitalSlotValueChanged;

        void RefreshInputs();

        int[] GetCurrentAnalogValues();
    }
}
