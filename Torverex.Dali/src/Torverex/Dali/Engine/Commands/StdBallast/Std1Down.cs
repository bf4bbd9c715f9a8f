using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Down Command
    /// </summary>
    internal class Std1Down : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1Down"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1Down(DaliAddressType addressType, byte address)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0x02 steps the level down. The address byte is built with the third argument
            // set to true, like the other addressed ballast commands. The command is sent once, at
            // normal priority.
            StdOpCode = 0x02;
        }

        #endregion
    }
}
