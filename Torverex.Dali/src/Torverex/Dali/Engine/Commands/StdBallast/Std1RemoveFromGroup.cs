using System;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Remove from Group Command
    /// </summary>
    internal class Std1RemoveFromGroup : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1RemoveFromGroup"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        /// <param name="groupNo">The group no.</param>
        public Std1RemoveFromGroup(DaliAddressType addressType, byte address, byte groupNo) 
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            //  Validate input parameters
            if (groupNo >= 16) { IsValid = false; }
            // A group number of 16 or more only clears IsValid. The mask keeps the opcode within
            // 0x70 to 0x7F, so 16 becomes 0.
            groupNo &= 0x0F;

            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // The opcode is 0x70 plus the group number, so group 9 gives 0x79. The command is
            // marked repeatable and sent at high priority.
            StdOpCode = (byte)(0x70 + groupNo);
        }

        #endregion
    }
}
