/*
 * Byte-backed kinds of DALI input instance, with explicit values 0 to 4.
 */
namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    // ReSharper disable once InconsistentNaming
    public enum DaliInputInstanceType : byte
    {
        Generic = 0,
        PushButton = 1,
        AbsoluteInput = 2,
        OccupancySensor = 3,
        LightSensor = 4
    }
}
