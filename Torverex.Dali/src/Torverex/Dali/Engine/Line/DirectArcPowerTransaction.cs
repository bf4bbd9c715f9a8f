using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Transaction that sets the arc power level directly (DAPC).
    /// </summary>
    internal sealed class DirectArcPowerTransaction : DaliTransaction
    {
        public DirectArcPowerTransaction(IDaliTransactionObserver observer, int transactionId, DaliAddressType addressType, byte address, byte level)
            : base(observer, transactionId, null)
        {
            AddCommand(new Std1DirectArcPowerControl(addressType, address, level));
        }
    }
}
