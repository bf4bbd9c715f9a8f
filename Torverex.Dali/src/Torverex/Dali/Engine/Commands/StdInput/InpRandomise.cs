/*
 * Builds the fixed three-byte DaliInput command C1 02 00. It needs no address or argument and
 * expects no answer.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpRandomise : DaliCommand
    {

        #region constructors

        /// <summary>
        /// The third base argument is true here, as in InpReset and InpInitialise, while every
        /// query constructor in this folder passes false.
        /// </summary>
        public InpRandomise() : base(DaliProtocolType.DaliInput, QueryMode.Command, true, CommandPriority.Priority2, 0,
            0x18)
        {
            // Takes no address, and the last byte is always zero.
            Data2 = 0xC1;
            Data1 = 0x02;
            Data0 = 0x00;
        }

        #endregion constructors
    }
}
