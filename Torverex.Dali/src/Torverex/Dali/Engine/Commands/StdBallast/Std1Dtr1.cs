using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// DTR1 Command
    /// </summary>
    internal class Std1Dtr1 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1Dtr1"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public Std1Dtr1(byte data)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xC3;
            // The special address 0xC3 writes the data byte into DTR1. IsUsingDtr marks this
            // command as touching DTR state, so it must stay in order with the command that reads
            // DTR1.
            StdOpCode = data;
            IsUsingDtr = true;
        }

        #endregion
    }
}
