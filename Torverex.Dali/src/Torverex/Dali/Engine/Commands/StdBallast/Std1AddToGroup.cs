using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Add To Group Command
    /// </summary>
    internal class Std1AddToGroup : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1AddToGroup"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        /// <param name="groupNo">The group no.</param>
        public Std1AddToGroup(DaliAddressType addressType, byte address, byte groupNo)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            //  Validate input parameters
            if (groupNo >= 16) { IsValid = false; }
            // A group number of 16 or more only clears IsValid and does not throw. The mask keeps
            // the opcode inside the 0x60 to 0x6F block, so 17 becomes 1 rather than spilling into
            // 0x70.
            groupNo &= 0x0F;

            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // The opcode is 0x60 plus the group number, so group 5 gives 0x65. The command is
            // marked repeatable because the base takes true, and it runs at high priority.
            StdOpCode = (byte)(0x60 + groupNo);
        }

        #endregion
    }
}
