/*
 * Callback contract with three notifications: property updates, state changes and found devices.
 * The last two carry the protocol type, short address, Guid and device type, plus unnamed boolean
 * flags.
 */
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    internal interface IDaliDeviceObserver
    {
        void UpdateProperty(DaliDevicePropertyEventArgs args);

        void OnDeviceStateChanged(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState state, bool firstFlag, bool secondFlag, System.Guid deviceId, DaliDeviceType deviceType);

        void OnDeviceFound(DaliProtocolType protocolType, byte shortAddress, System.Guid deviceId, DaliDeviceType deviceType, bool flag);
    }
}
