namespace Torverex.Base.Protection.Pic;

/// <summary>
/// State of the PIC
/// </summary>
internal enum PicState
{
    /// <summary>
    /// Initalized
    /// </summary>
    Idle,

    /// <summary>
    /// Transmitting, state to init
    /// </summary>
    TxInit,

    /// <summary>
    /// Transmit, state to set/read the databits
    /// </summary>
    TxSetBit,

    /// <summary>
    /// Transmit, state when the clock is low and data can be set
    /// </summary>
    TxClkLow,

    /// <summary>
    /// Transmit, state to switch the data direction
    /// </summary>
    SwitchDir,

    /// <summary>
    /// Receive, state to wait before polling (to geive the PIC the chance to load data bits)
    /// </summary>
    RxDelay,

    /// <summary>
    /// Receive, state to poll the data metered by the clock signals
    /// </summary>
    RxPoll,

    /// <summary>
    /// Receive, state to initialize
    /// </summary>
    RxInit,

    /// <summary>
    /// Receive, state when the clock is low and the data should be read
    /// </summary>
    RxClkLow,

    /// <summary>
    /// Receive, state when the clock is high
    /// </summary>
    RxGetBit,
}
