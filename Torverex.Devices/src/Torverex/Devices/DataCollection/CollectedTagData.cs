/*
 * Records one sighting of a tracking tag, identified by type and address, by a detector device at
 * a given time with a distance indicator. It serializes to compact JSON that the JSON constructor
 * reads back by the same keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Torverex.Devices.DataCollection
{
    internal sealed class CollectedTagData : CollectedData
    {
        public CollectedTagData(Guid detectorDevice, string tagType, string tagAddress, DateTime timestamp, double distanceIndicator)
            : base(CollectedDataType.TrackingTagDetection)
        {
            this.DetectorDevice = detectorDevice;
            this.TagType = tagType;
            this.TagAddress = tagAddress;
            this.Timestamp = timestamp;
            this.DistanceIndicator = distanceIndicator;
        }

        /// <summary>
        /// Each key must be present, and detectorDevice must be a Guid string; tagType and
        /// tagAddress are taken as given, so a JSON null leaves them null.
        /// </summary>
        public CollectedTagData(JObject json)
            : base(CollectedDataType.TrackingTagDetection)
        {
            this.DetectorDevice = Guid.Parse(json["detectorDevice"].Value<string>());
            this.TagType = json["tagType"].Value<string>();
            this.TagAddress = json["tagAddress"].Value<string>();
            this.Timestamp = json["timestamp"].Value<DateTime>();
            this.DistanceIndicator = json["distanceIndicator"].Value<double>();
        }

        public Guid DetectorDevice { get; }

        public string TagType { get; }

        public string TagAddress { get; }

        public override DateTime Timestamp { get; }

        public double DistanceIndicator { get; }

        /// <summary>
        /// The type key is written for whoever reads the output and is not checked by the JSON
        /// constructor.
        /// </summary>
        public override string ToJsonString()
        {
            return new JObject
            {
                ["type"] = "TrackingTagDetection",
                ["detectorDevice"] = DetectorDevice,
                ["tagType"] = TagType,
                ["tagAddress"] = TagAddress,
                ["timestamp"] = Timestamp,
                ["distanceIndicator"] = DistanceIndicator
            }.ToString(Formatting.None);
        }
    }
}
