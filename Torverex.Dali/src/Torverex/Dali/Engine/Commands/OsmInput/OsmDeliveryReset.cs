using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// Command specific data of 0xC0 selects the command class and the command opcode is 33 restoring the factory default data.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmDeliveryReset : DaliCommand
    {
        /// <summary>
        /// The third base argument is true, as for other configuration writes. Class 0xC0 with
        /// opcode 0x21 selects the factory reset.
        /// </summary>
        public OsmDeliveryReset(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority1, 0, 24)
        {
            OsmAddressCode = this.GetAddressByte(addressType, address, true);
            Data1 = 0xC0;
            // 0x21 is 33 in decimal, which matches the opcode number given in the summary.
            Data0 = 0x21;
        }
    }
}
