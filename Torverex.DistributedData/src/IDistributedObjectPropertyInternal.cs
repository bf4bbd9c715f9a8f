using System;
using System.Text.Json;

namespace Torverex.DistributedData
{
    /// <summary>
    /// The pool-facing side of single and list properties.
    /// </summary>
    internal interface IDistributedObjectPropertyInternal
    {
        string Name { get; }

        DistributedObject Owner { get; }

        string HistoryMeasurementTags { get; }

        void UpdateFromPool(byte[] value, bool bulkUpdate);

        void ResetToDefault();

        (bool Updated, byte[] Value) GetAndClearUncommittedValue();

        void SetPublishAction(Action<byte[]> publishAction);

        void SetHistoricalDataAccessor(IHistoricalDataAccessorInternal historicalDataAccessor);

        void WriteToJson(Utf8JsonWriter writer);

        void PublishToMqtt();
    }
}
