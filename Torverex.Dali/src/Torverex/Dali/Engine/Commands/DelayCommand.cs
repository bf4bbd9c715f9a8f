using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands
{
    /// <summary>
    /// A pause inside a command sequence: no frame is sent, the transmitter only waits
    /// <see cref="DaliCommand.AfterSentWaitTimeInMs"/> before the next command (e.g. after RESET,
    /// which a control gear needs up to 300 ms to carry out).
    /// </summary>
    internal class DelayCommand : DaliCommand
    {
        #region Constructor

        public DelayCommand()
            : this(DaliProtocolType.DaliStandard, 300)
        {
        }

        public DelayCommand(DaliProtocolType protocolType, uint delayInMs)
            : base(protocolType, QueryMode.Command, false, CommandPriority.Priority2, 0, 0)
        {
            AfterSentWaitTimeInMs = delayInMs;
            IsValid = true;
        }

        #endregion
    }
}
