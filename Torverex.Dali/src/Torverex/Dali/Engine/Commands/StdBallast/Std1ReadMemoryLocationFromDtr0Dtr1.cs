using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Read Memory Location from DTR0-DTR1 Command
    /// </summary>
    internal class Std1ReadMemoryLocationFromDtr0Dtr1 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1ReadMemoryLocationFromDtr0Dtr1"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Std1ReadMemoryLocationFromDtr0Dtr1(DaliAddressType addressType, byte address) : 
            base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = GetAddressByte(addressType, address, true);
            // Opcode 0xC5 reads the memory location chosen by DTR0 and DTR1. Both registers must
            // be written before this query, and IsUsingDtr marks that dependency.
            StdOpCode = 0xC5;

            //  Answer DTR 
            IsUsingDtr = true;
        }

        #endregion
    }
}
