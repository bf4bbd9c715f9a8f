/*
 * Declares a data collector that takes layouts, sensor readings and tracking-tag detections
 * through separate Push calls. It exposes running totals of data sets collected and transferred.
 * The target, storage directory, retention threshold and time source are all set through the
 * interface, and how they interact is left to implementations.
 */
using System;
namespace Torverex.Devices.DataCollection
{
    using Torverex.Devices.Arrangement;
    using Torverex.Devices.Description;
    using Torverex.Base.Utils;

    using System.Collections.Generic;
    public interface IDataCollector
    {
        DataTarget Target { get; set; }
        TimeSpan DataKeepingThreshold { get; set; }
        IDateTimeProvider DateTimeProvider { get; set; }
        long DataSetsCollected { get; }
        long DataSetsTransferred { get; }

        void SetStorageDirectory(string path);

        void PushConfiguration(IReadOnlyCollection<Layout> layouts);

        void PushSensorData(Guid sourceDevice, TorverexSensorType sensorType, int sensorIndex, DateTime timestamp, double value);

        void PushTrackingTagDetection(Guid detectorDevice, string tagType, string tagAddress, DateTime timestamp, double distanceIndicator);
    }
}
