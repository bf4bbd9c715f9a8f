using System;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Remove from Scene Command
    /// </summary>
    internal class Std1RemoveFromScene : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1RemoveFromScene"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        /// <param name="sceneNo">The scene no.</param>
        public Std1RemoveFromScene(DaliAddressType addressType, byte address, byte sceneNo)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);

            //  Validate input parameters
            if (sceneNo >= 16) { IsValid = false; }
            // A scene number of 16 or more only clears IsValid. The mask keeps the opcode within
            // 0x50 to 0x5F, so 16 becomes 0.
            sceneNo &= 0x0F;

            // The opcode is 0x50 plus the scene number, so scene 2 gives 0x52. The command is
            // marked repeatable and sent at normal priority.
            StdOpCode = (byte)(0x50 + sceneNo);
        }

        #endregion
    }
}
