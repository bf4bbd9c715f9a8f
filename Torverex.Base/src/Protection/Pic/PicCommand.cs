namespace Torverex.Base.Protection.Pic;

/// <summary>
/// PIC commands to read/write
/// </summary>
internal enum PicCommand : byte
{
    /// <summary>
    /// Read the version
    /// </summary>
    ReadVersion = 1,

    /// <summary>
    /// Perform challenge response
    /// </summary>
    ChallengeResponse = 2,

    /// <summary>
    /// Write the EEPROM
    /// </summary>
    WriteEeprom = 3,

    /// <summary>
    /// Read the EEPROM
    /// </summary>
    ReadEeprom = 4,
}
