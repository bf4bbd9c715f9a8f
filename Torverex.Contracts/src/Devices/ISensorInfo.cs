/*
 * One sensor reading: name, numeric value, unit string and type.
 */
namespace Torverex.Contracts.Devices
{
    public interface ISensorInfo
    {
        string Name { get; }
        double Value { get; }
        string Unit { get; }
        SensorType Type { get; }
    }
}
