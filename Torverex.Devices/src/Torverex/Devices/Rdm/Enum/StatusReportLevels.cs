namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// Status type requested with GET STATUS_MESSAGES (ANSI E1.20 table A-4): the device returns
    /// messages of this level and above.
    /// </summary>
    public enum StatusReportLevels : byte
    {
        None = 0x00,
        GetLastMessage = 0x01,
        Advisory = 0x02,
        Warning = 0x03,
        Error = 0x04
    }
}
