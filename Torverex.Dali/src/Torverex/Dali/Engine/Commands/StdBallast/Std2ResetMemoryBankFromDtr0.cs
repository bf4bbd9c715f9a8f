using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Reset addressed Memory location to default value "FFh" (see IEC 62386-102:2014 Section 9.10)
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2ResetMemoryBankFromDtr0 : DaliCommand
    {
        /// <summary>
        /// The third base argument is true and priority is One. The memory bank to reset is
        /// selected by DTR0, which must be loaded first.
        /// </summary>
        public Std2ResetMemoryBankFromDtr0(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority1, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            this.StdOpCode = 0x24;
            // The DTR flag marks this command as dependent on DTR0 holding the bank selector.
            this.IsUsingDtr = true;
        }
    }
}
