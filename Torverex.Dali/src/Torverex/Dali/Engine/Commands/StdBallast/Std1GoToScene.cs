using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Go To Scene Command
    /// </summary>
    internal class Std1GoToScene : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1GoToScene"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        /// <param name="sceneNo">The scene no.</param>
        public Std1GoToScene(DaliAddressType addressType, byte address, byte sceneNo)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);

            //  Validate input parameters
            if (sceneNo >= 16) { IsValid = false; }
            // A scene number of 16 or more only clears IsValid. The mask keeps the opcode within
            // 0x10 to 0x1F, so 18 becomes 2.
            sceneNo &= 0x0F;

            // The opcode is 0x10 plus the scene number, so scene 3 gives 0x13. The command is not
            // repeated and runs at highest priority.
            StdOpCode = (byte)(0x10 + sceneNo);
        }

        #endregion
    }
}
