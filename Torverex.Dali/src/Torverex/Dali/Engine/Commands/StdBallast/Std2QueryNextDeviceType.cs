using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Queries next device type supported. The last Device type (255) will respond yes
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2QueryNextDeviceType : DaliCommand
    {
        /// <summary>
        /// This is meant to be sent repeatedly. Each send yields the next supported device type,
        /// and per the summary the reply 255 ends the list.
        /// </summary>
        public Std2QueryNextDeviceType(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xA7 sits between 0xA6 and 0xA8 in the Std2 query block.
            this.StdOpCode = 0xA7;
        }
    }
}
