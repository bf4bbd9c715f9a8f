using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Enable DACP Sequence Command
    /// </summary>
    internal class Std1EnableDacpSequence : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1EnableDacpSequence"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1EnableDacpSequence(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x09 enables a direct arc power sequence. The command is sent once at highest
            // priority so that it can come just before the arc commands it applies to.
            StdOpCode = 0x09;
        }

        #endregion
    }
}
