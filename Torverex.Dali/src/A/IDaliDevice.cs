/*
 * Contract for a device with a byte short address, settable Guid, TH properties and protocol type,
 * taking property updates and registering or unregistering LH items.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    internal interface IDaliDevice
    {
        byte ShortAddress { get; }

        TH Properties { get; }

        DaliProtocolType ProtocolType { get; }

        System.Guid DeviceId { get; set; }

        void UpdateProperty(DaliDevicePropertyEventArgs args);

        void Register(LH item);

        void Unregister(LH item);
    }
}
