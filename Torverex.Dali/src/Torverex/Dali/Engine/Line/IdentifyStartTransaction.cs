using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Transaction that starts the identification of the device (IDENTIFY DEVICE).
    /// </summary>
    internal sealed class IdentifyStartTransaction : DaliTransaction
    {
        public IdentifyStartTransaction(IDaliTransactionObserver observer, int transactionId, DaliAddressType addressType, byte address)
            : base(observer, transactionId, null)
        {
            AddCommand(new Std2IdentifyDevice(addressType, address));
        }
    }
}
