using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Store the value encoded in DTR0 to Memory Bank 0 (MCT) and defines temperature of primary N in Kelvin
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8StoreTyPrimaryN : DaliCommand
    {
        /// <summary>
        /// This stores the primary N temperature from DTR0. The caller must also have selected
        /// primary N; nothing in this class sets it.
        /// </summary>
        public Std1Type8StoreTyPrimaryN(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xF0 is the first opcode of the store block, with 0xF1 as the xy coordinate
            // sibling.
            this.StdOpCode = 0xF0;
        }
    }
}
