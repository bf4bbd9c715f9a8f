using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Reset Command
    /// </summary>
    internal class Std1Reset : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1Reset"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1Reset(DaliAddressType addressType, byte address) 
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x20 resets the device. The command is marked repeatable and sent at normal
            // priority, using the same address encoding as the other addressed commands.
            StdOpCode = 0x20;
        }

        #endregion
    }
}
