namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    /// <summary>
    /// This Enum is exactly the same as the dali.h declaration of the enum direction_t.
    /// Players implemented in this assembly which use the direction_t in the DaliLineController,
    /// should no expose directly its use in the IDaliLineController.
    /// This way we try, to be independent of the players.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public enum SignalDirection
    {
        /// <summary>
        /// None is the default value 0.
        /// </summary>
        None,
        ToController,
        ToEngine
    }
}
