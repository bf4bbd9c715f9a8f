using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Transaction that stores a new MAX LEVEL: the level goes to DTR0, then SET MAX LEVEL (DTR0).
    /// </summary>
    internal sealed class SetMaxLevelTransaction : DaliTransaction
    {
        public SetMaxLevelTransaction(IDaliTransactionObserver observer, int transactionId, DaliAddressType addressType, byte address, byte level)
            : base(observer, transactionId, null)
        {
            AddCommand(new Std1Dtr0(level));
            AddCommand(new Std1SetMaxLevelFromDtr0(addressType, address));
        }
    }
}
