using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Transaction that stores a new MIN LEVEL: the level goes to DTR0, then SET MIN LEVEL (DTR0).
    /// </summary>
    internal sealed class SetMinLevelTransaction : DaliTransaction
    {
        public SetMinLevelTransaction(IDaliTransactionObserver observer, int transactionId, DaliAddressType addressType, byte address, byte level)
            : base(observer, transactionId, null)
        {
            AddCommand(new Std1Dtr0(level));
            AddCommand(new Std1SetMinLevelFromDtr0(addressType, address));
        }
    }
}
