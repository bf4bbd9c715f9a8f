/*
 * Declares an analog input interface with an input count, a refresh call and a read of current
 * values as ints.
 */
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
namespace Torverex.Devices.Interfaces.AnalogIo
{
    public interface IAnalogIoInterface : IFunctionalInterface
    {
        int InputCount { get; }

        void RefreshInputs();

        int[] GetCurrentAnalogValues();
    }
}
