/*
 * E1.20 status ids kept in natural byte order, unlike RdmParameterId; the high nibble groups them,
 * by name: 0x0x calibration and sensors, 0x1x lamp, 0x2x temperature, 0x3x electrical, 0x4x
 * dimmer, 0x5x readiness.
 */
namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// E1.20 Table A-15: STATUS_ID values
    /// </summary>
    public enum RdmStatusMessageId : ushort
    {
        CalFail = 0x01,
        SensNotFound = 0x02,
        SensAlwaysOn = 0x03,

        LampDoused = 0x11,
        LampStrike = 0x12,

        OverTemp = 0x21,
        UnderTemp = 0x22,
        SensOutRange = 0x23,

        OverVoltagePhase = 0x31,
        UnderVoltagePhase = 0x32,
        OverCurrent = 0x33,
        UnderCurrent = 0x34,
        Phase = 0x35,
        PhaseError = 0x36,
        Amps = 0x37,
        Volts = 0x38,

        DimSlotOccupied = 0x41,
        BreakerTrip = 0x42,
        Watts = 0x43,

        DimFailure = 0x44,
        DimPanic = 0x45,

        Ready = 0x50,
        NotReady = 0x51,
        LowFluid = 0x52
    }
}
