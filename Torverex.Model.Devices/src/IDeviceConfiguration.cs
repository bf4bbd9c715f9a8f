/*
 * A per-type configuration view that exposes the device it was built for.
 */
namespace Torverex.Model.Devices
{
    public interface IDeviceConfiguration
    {
        ConfiguredDevice Device { get; } 
    }
}
