using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Search Address L Command
    /// </summary>
    internal class Std1SearchAddressL : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1SearchAddressL"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public Std1SearchAddressL(byte data) : 
            base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xB5;
            // The special address 0xB5 sets the low byte of the search address. The data byte is
            // sent unchanged, with no range check.
            StdOpCode = data;
        }

        #endregion
    }
}
