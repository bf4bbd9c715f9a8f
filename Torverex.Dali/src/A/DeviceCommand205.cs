/*
 * Builds a DaliInput command of type GG.VG.K at Priority5, with J from the address type and
 * address, K set to 205, and P from the instance.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    internal sealed class DeviceCommand205 : GG
    {
        public DeviceCommand205(DaliAddressType addressType, byte address, byte instance) : base(DaliProtocolType.DaliInput, GG.VG.K, false, CommandPriority.Priority5, 0, 24)
        {
            set_J(this.P(addressType, address, true));
            set_K((byte)205);
            set_P(this.K(instance));
        }
    }
}
