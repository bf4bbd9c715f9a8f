using Torverex.Devices.Contracts.Internal.Dali.Engine;
using DaliProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// DTR0 Command
    /// </summary>
    internal class Std1Dtr0 : DaliCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Std1Dtr0"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public Std1Dtr0(byte data)
            : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 0, 16)
        {
            //  Set command data
            StdAddressCode = 0xA3;
            // The special address 0xA3 writes the data byte into DTR0. Because of IsUsingDtr,
            // later commands that read DTR0 can depend on this one being sent first.
            StdOpCode = data;
            IsUsingDtr = true;
        }

        #endregion
    }
}
