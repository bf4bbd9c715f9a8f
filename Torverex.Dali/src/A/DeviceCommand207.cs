/*
 * Builds a DaliInput command of type GG.VG.P at Priority2 with false as the third base argument, K
 * set to 207, and J and P from the address and instance.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    internal sealed class DeviceCommand207 : GG
    {
        public DeviceCommand207(DaliAddressType addressType, byte address, byte instance) : base(DaliProtocolType.DaliInput, GG.VG.P, false, CommandPriority.Priority2, 0, 24)
        {
            set_J(this.P(addressType, address, true));
            set_K((byte)207);
            set_P(this.K(instance));
        }
    }
}
