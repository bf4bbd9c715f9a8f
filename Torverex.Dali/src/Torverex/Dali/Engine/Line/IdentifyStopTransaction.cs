using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Transaction that ends the identification of the device (TERMINATE).
    /// </summary>
    internal sealed class IdentifyStopTransaction : DaliTransaction
    {
        public IdentifyStopTransaction(IDaliTransactionObserver observer, int transactionId, DaliAddressType addressType, byte address)
            : base(observer, transactionId, null)
        {
            AddCommand(new Std1Terminate());
        }
    }
}
