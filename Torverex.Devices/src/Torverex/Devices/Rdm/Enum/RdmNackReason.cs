/*
 * NACK reason codes held with their two bytes swapped, like RdmParameterId: E1.20's FORMAT_ERROR
 * 0x0001 appears here as 0x0100, so the high byte carries the code.
 */
namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-5: Response Nack Reason Codes
    /// </summary>
    internal enum RdmNackReason : ushort
    {
        UnknownPid = 0x0000,
        FormatError = 0x0100,
        HardwareFault = 0x0200,
        ProxyReject = 0x0300,
        WriteProtect = 0x0400,
        UnsupportedCommandClass = 0x0500,
        DataOutOfRange = 0x0600,
        BufferFull = 0x0700,
        PacketSizeUnsupported = 0x0800,
        SubDeviceOutOfRange = 0x0900,
        ProxyBufferFull = 0x0A00
    }
}
