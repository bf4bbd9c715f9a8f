using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Transaction that switches the lamps off (OFF).
    /// </summary>
    internal sealed class LightOffTransaction : DaliTransaction
    {
        public LightOffTransaction(IDaliTransactionObserver observer, int transactionId, DaliAddressType addressType, byte address)
            : base(observer, transactionId, null)
        {
            AddCommand(new Std1Off(addressType, address));
        }
    }
}
