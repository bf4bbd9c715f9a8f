using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// DTR2 Command
    /// </summary>
    internal class Std1Dtr2 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1Dtr2"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public Std1Dtr2(byte data)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xC5;
            // The special address 0xC5 writes the data byte into DTR2. IsUsingDtr marks the DTR
            // dependency, so sending this out of order changes what the following command reads.
            StdOpCode = data;
            IsUsingDtr = true;
        }

        #endregion
    }
}
