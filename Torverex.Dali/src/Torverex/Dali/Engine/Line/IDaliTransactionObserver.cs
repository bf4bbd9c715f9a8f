namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Gets told when the transmitter has finished a transaction (every command sent and every answer
    /// received, missed or collided).
    /// </summary>
    internal interface IDaliTransactionObserver
    {
        void OnTransactionFinished(DaliTransaction transaction);
    }
}
