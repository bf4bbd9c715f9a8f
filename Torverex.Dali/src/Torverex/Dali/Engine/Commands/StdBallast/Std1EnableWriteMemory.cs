using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Enable Write Memory Command
    /// </summary>
    internal class Std1EnableWriteMemory : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1EnableWriteMemory"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1EnableWriteMemory(DaliAddressType addressType, byte address) 
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x81 enables memory writes. The command is marked repeatable and runs at high
            // priority, so it can be sent ahead of the memory writes that need it.
            StdOpCode = 0x81;
        }

        #endregion
    }
}
