using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Torverex.Devices.DataCollection
{
    /// <summary>
    /// Information of a detected RF tag.
    /// </summary>
    internal sealed class TagDetectionData : CollectedData
    {
        /// <summary>
        /// Gets the ID of the detector device.
        /// </summary>
        private readonly Guid DetectorDeviceId;

        /// <summary>
        /// Gets some kind of distance indicator.
        /// Whatever unit and meaning that has. Depends on the sensor device.
        /// </summary>
        private readonly double DistIndicator;

        /// <summary>
        /// Creates new instance of <see cref="TagDetectionData"/>.
        /// </summary>
        /// <param name="detectorDeviceId">ID of the source device.</param>
        /// <param name="tagType">Type of the detected tag.</param>
        /// <param name="tagAddress">Tag address.</param>
        /// <param name="timestamp">Time stamp.</param>
        /// <param name="distIndicator">Distance indicator.</param>
        public TagDetectionData(Guid detectorDeviceId, string tagType, string tagAddress, DateTime timestamp, double distIndicator)
            : base(CollectedDataType.TrackingTagDetection)
        {
            this.DetectorDeviceId = detectorDeviceId;
            this.TagType = tagType;
            this.TagAddress = tagAddress;
            this.Timestamp = timestamp;
            this.DistIndicator = distIndicator;
        }

        /// <summary>
        /// Creates new <see cref="TagDetectionData"/> from JSON message.
        /// </summary>
        /// <param name="source">Message content.</param>
        public TagDetectionData(JObject source)
            : base(CollectedDataType.TrackingTagDetection)
        {
            // "DetectorDeviceId" and "DistIndicator" come from the private field names, and must
            // match the keys in ToJsonString.
            DetectorDeviceId = Guid.Parse((string)source[nameof(this.DetectorDeviceId)]);
            // TagType and TagAddress may be absent. The string cast then yields null instead of
            // throwing.
            this.TagType = (string)source[nameof(this.TagType)];
            this.TagAddress = (string)source[nameof(this.TagAddress)];
            // The timestamp must arrive as a date token for this cast, as written by ToJsonString.
            this.Timestamp = (DateTime)source[nameof(this.Timestamp)];
            this.DistIndicator = (double)source[nameof(this.DistIndicator)];
        }

        /// <summary>
        /// Gets the ID of the detector device.
        /// </summary>
        public Guid DetectorDevice => this.DetectorDeviceId;

        /// <summary>
        /// Gets the type of the detected tag.
        /// </summary>
        public string TagType { get; }

        /// <summary>
        /// Gets the address (universal unique id) of the detected tag.
        /// </summary>
        public string TagAddress { get; }

        /// <summary>
        /// Gets the time stamp of the data.
        /// </summary>
        public override DateTime Timestamp { get; }

        /// <summary>
        /// Gets some kind of distance indicator.
        /// Whatever unit and meaning that has. Depends on the sensor device.
        /// </summary>
        public double DistanceIndicator => this.DistIndicator;

        /// <inheritdoc/>
        public override string ToJsonString()
        {
            // The tag strings are written as given, so a null TagType or TagAddress is sent as a
            // JSON null. On read, these round-trip to null.
            return new JObject
            {
                { "messageType", "TagDetection" },
                { nameof(DetectorDeviceId), DetectorDeviceId },
                { nameof(this.TagType), this.TagType },
                { nameof(this.TagAddress), this.TagAddress },
                { nameof(this.Timestamp), this.Timestamp },
                { nameof(this.DistIndicator), this.DistIndicator },
            }.ToString(Formatting.None);
        }
    }
}
