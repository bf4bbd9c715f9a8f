using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Set fade time and fade rate for extended fading
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2SetExtendedFadeTimeFromDtr0 : DaliCommand
    {
        /// <summary>
        /// The value is read from DTR0, but this class does not set the DTR flag. Callers must
        /// still load DTR0 first.
        /// </summary>
        public Std2SetExtendedFadeTimeFromDtr0(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority1, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0x30 is the setter whose query partner is opcode 0xA8.
            this.StdOpCode = 0x30;
        }
    }
}
