/*
 * Kinds of instance a DALI input configuration is built from.
 */
namespace Torverex.Contracts.Dali
{
    public enum InputInstanceTypes
    {
        Generic,
        PushButton,
        AbsoluteInput,
        OccupancySensor,
        LightSensor
    }
}
