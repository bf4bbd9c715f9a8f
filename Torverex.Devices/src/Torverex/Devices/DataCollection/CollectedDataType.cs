/*
 * Numbers the three kinds of collected data from 0, matching IDataCollector's three Push methods
 * by name.
 */
namespace Torverex.Devices.DataCollection
{
    public enum CollectedDataType : int
    {
        Configuration = 0,
        SensorData = 1,
        TrackingTagDetection = 2,
    }
}
