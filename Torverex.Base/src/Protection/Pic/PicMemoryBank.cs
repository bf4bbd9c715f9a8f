namespace Torverex.Base.Protection.Pic
{
  /// <summary>
  /// Byte-sized bank numbers 0 to 7 on the PIC. Values must not change, because each one selects a
  /// physical bank.
  /// </summary>
  internal enum PicMemoryBank : byte
  {
    /// <summary>
    /// the MAC
    /// </summary>
    Mac = 0x00,
    /// <summary>
    /// initialized with 0x00
    /// </summary>
    Dongle = 0x01,
    // time limited (former unused crypt bank)
    Credits = 0x02,
    /// <summary>
    /// not yet initialized
    /// </summary>
    Bank3 = 0x03,
    /// <summary>
    /// not yet initialized
    /// </summary>
    Bank4 = 0x04,
    /// <summary>
    /// not yet initialized
    /// </summary>
    Bank5 = 0x05,
    /// <summary>
    /// Part1 of the hardware id of the pic
    /// </summary>
    HardwareId1 = 0x06,
    /// <summary>
    /// Part2 of the hardware id of the pic
    /// </summary>
    HardwareId2 = 0x07
  }
}
