/*
 * Five event schemes for DALI inputs, with explicit values 0 to 4.
 */
namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public enum DaliInpEventScheme
    {
        Instance = 0, 
        Device = 1, 
        DeviceInstance = 2, 
        DeviceGroup = 3, 
        InstanceGroup = 4
    }
}
