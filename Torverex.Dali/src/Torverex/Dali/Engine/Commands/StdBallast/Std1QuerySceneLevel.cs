using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Query Scene Level
    /// </summary>
    internal class Std1QuerySceneLevel : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1QuerySceneLevel"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        /// <param name="sceneNo">The scene no.</param>
        public Std1QuerySceneLevel(DaliAddressType addressType, byte address, byte sceneNo) :
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);

            //  Validate input parameters
            if (sceneNo >= 16) { IsValid = false; }
            // A scene number of 16 or more only clears IsValid. The mask keeps the opcode inside
            // the 0xB0 to 0xBF block, so 20 becomes 4.
            sceneNo &= 0x0F;

            // The opcode is 0xB0 plus the scene number, so scene 7 gives 0xB7. The query allows
            // one resend through ResendQueryCountDown.
            StdOpCode = (byte)(0xB0 + sceneNo);

            //  Allow retransmission
            ResendQueryCountDown = 1;
        }

        #endregion
    }
}
