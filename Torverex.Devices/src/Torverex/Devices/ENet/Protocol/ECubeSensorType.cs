/*
 * None is 0, and the other members count up implicitly from Temperature = 1 to Presence = 8.
 * Inserting a member shifts every later value.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum ECubeSensorType : byte
    {
        None = 0,
        Temperature,
        Humidity ,
        Intensity,
        Motion,
        Power,
        Energy,
        LightValue,
        Presence
    }
}
