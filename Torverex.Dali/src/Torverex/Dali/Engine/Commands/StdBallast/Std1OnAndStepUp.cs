using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// On And Step Up Command
    /// </summary>
    internal class Std1OnAndStepUp : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1OnAndStepUp"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1OnAndStepUp(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x08 switches the lamp on and steps it up. The command is sent once at normal
            // priority, and it will not be resent if the frame is lost.
            StdOpCode = 0x08;
        }

        #endregion
    }
}
