using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Transaction that switches the lamps on (RECALL MAX LEVEL).
    /// </summary>
    internal sealed class LightOnTransaction : DaliTransaction
    {
        public LightOnTransaction(IDaliTransactionObserver observer, int transactionId, DaliAddressType addressType, byte address)
            : base(observer, transactionId, null)
        {
            AddCommand(new Std1RecallMaxLevel(addressType, address));
        }
    }
}
