namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-16: Slot Type Values
    /// </summary>
    public enum RdmSlotType : byte
    {
        /// <summary>
        /// Undefined is 0xFF, apart from the contiguous 0x00 to 0x07 types.
        /// </summary>
        Primary = 0x00,
        Fine = 0x01,
        Timing = 0x02,
        Speed = 0x03,
        Control = 0x04,
        Index = 0x05,
        Rotation = 0x06,
        IndexRotate = 0x07,
        Undefined = 0xff
    }
}
