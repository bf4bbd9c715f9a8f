namespace Torverex.Base.Protection.Pic;

/// <summary>
/// Provides access to the I/O pad of the PIC
/// </summary>
internal interface IPicIoInterface
{
    /// <summary>
    /// Sets the chip select high.
    /// </summary>
    void SetChipSelectHigh();

    /// <summary>
    /// Sets the chip select low.
    /// </summary>
    void SetChipSelectLow();

    /// <summary>
    /// Sets the data high.
    /// </summary>
    void SetDataHigh();

    /// <summary>
    /// Sets the data low.
    /// </summary>
    void SetDataLow();

    /// <summary>
    /// Sets the clock high.
    /// </summary>
    void SetClockHigh();

    /// <summary>
    /// Sets the clock low.
    /// </summary>
    void SetClockLow();

    /// <summary>
    /// Reads data from the PIC.
    /// </summary>
    bool ReadData();

    /// <summary>
    /// Changes the direction of the data bits.
    /// </summary>
    /// <param name="direction">The direction.</param>
    void SetDataDirection(PinDirection direction);
}
