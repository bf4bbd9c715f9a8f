/*
 * Records one detection of a tag by a detector device: the detector's Guid, the tag type and
 * address as plain strings, the detection time and a distance indicator. One constructor takes the
 * values directly. The other reads the JObject that ToJsonString writes, under matching keys.
 * CollectedData.FromJsonString reaches it when the type tag is
 * CollectedDataType_TrackingTagDetectionData, and any parse exception there yields null.
 */
using System;
using Torverex.Devices.Description;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.DataCollection
{
    internal sealed class TrackingTagDetectionData : CollectedData
    {
        public TrackingTagDetectionData(Guid detectorDevice, string tagType, string tagAddress, 
            DateTime timestamp, double proxi) :
            base(CollectedDataType.TrackingTagDetection)
        {
            DetectorDevice = detectorDevice;
            TagType = tagType;
            TagAddress = tagAddress;
            Timestamp = timestamp;
            // The parameter proxi is stored as DistanceIndicator and written under the distance
            // key; nothing here limits its range.
            DistanceIndicator = proxi;
        }

        public TrackingTagDetectionData(JObject json) : base(CollectedDataType.TrackingTagDetection)
        {
            DetectorDevice = Guid.Parse(json[JsonKeyNames.TrackingTagDetectedByJsonKey].Value<string>());
            TagType = json[JsonKeyNames.TrackingTagDetectedTagTypeJsonKey].Value<string>();
            TagAddress = json[JsonKeyNames.TrackingTagDetectedTagAddressJsonKey].Value<string>();
            // Newtonsoft writes the DateTime as a JSON date, and Value<DateTime> reads it back, so
            // both directions use the same representation.
            Timestamp = json[JsonKeyNames.TrackingTagDetectedTimestampJsonKey].Value<DateTime>();
            DistanceIndicator = json[JsonKeyNames.TrackingTagDetectedDistanceJsonKey].Value<Double>();
        }

        public Guid DetectorDevice { get; }
        public string TagType { get; }
        public string TagAddress { get; }
        public override DateTime Timestamp { get; }
        public double DistanceIndicator { get; }

        public override string ToJsonString()
        {
            return new JObject
            {
                [JsonKeyNames.CollectedDataTypeJsonKey] = JsonKeyNames.CollectedDataType_TrackingTagDetectionData,
                [JsonKeyNames.TrackingTagDetectedByJsonKey] = DetectorDevice,
                [JsonKeyNames.TrackingTagDetectedTagTypeJsonKey] = TagType,
                [JsonKeyNames.TrackingTagDetectedTagAddressJsonKey] = TagAddress,
                [JsonKeyNames.TrackingTagDetectedTimestampJsonKey] = Timestamp,
                [JsonKeyNames.TrackingTagDetectedDistanceJsonKey] = DistanceIndicator
            }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
