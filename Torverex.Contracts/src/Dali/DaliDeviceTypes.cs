/*
 * Kind of DALI device a configuration targets, read from IDaliDeviceConfiguration.DeviceType.
 */
namespace Torverex.Contracts.Dali
{
    public enum DaliDeviceTypes
    {
        Ballast,
        Input
    }
}
