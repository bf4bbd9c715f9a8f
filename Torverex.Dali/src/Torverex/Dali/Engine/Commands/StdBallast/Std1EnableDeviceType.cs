using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Enable Device Type Command
    /// </summary>
    internal class Std1EnableDeviceType : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1EnableDeviceType"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public Std1EnableDeviceType(byte data)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 0, 16)
        {
            //  Validate input parameters
            if (data >= 0xFE) { IsValid = false; }

            //  Set command data
            StdAddressCode = 0xC1;
            // The special address 0xC1 selects the device type for the next command. Values 0xFE
            // and 0xFF only clear IsValid and are still placed in the opcode byte.
            StdOpCode = data;
        }

        #endregion
    }
}
