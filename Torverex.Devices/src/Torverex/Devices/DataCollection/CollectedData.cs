using System;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.DataCollection
{
    /// <summary>
    /// Base class for all collected data.
    /// </summary>
    public abstract class CollectedData
    {
        /// <summary>
        /// Common constructor for all derived classes.
        /// </summary>
        /// <param name="dataType">The type of collection data.</param>
        protected CollectedData(CollectedDataType dataType)
        {
            DataType = dataType;
        }

        /// <summary>
        /// The data type of collected data.
        /// </summary>
        public CollectedDataType DataType { get; }

        /// <summary>
        /// The timestamp for the data collection operation.
        /// </summary>
        public abstract DateTime Timestamp { get; }

        /// <summary>
        /// Converts collected data to JSON-string representation.
        /// </summary>
        /// <returns>The collected data as a JSON-formatted string.</returns>
        public abstract string ToJsonString();

        /// <summary>
        /// Creates a new instance of collected data from its JSON-string representation.
        /// </summary>
        /// <param name="data">The JSON-formatted string.</param>
        /// <returns>The collected data, or null if the string is not recognized.</returns>
        public static CollectedData FromJsonString(string data)
        {
            // Any parse error, missing type key or malformed field ends in a null result instead
            // of an exception.
            try
            {
                JObject descr = JObject.Parse(data);
                // The type key picks the concrete class; each class writes its own tag in
                // ToJsonString, so the tags here must match.
                switch (descr[JsonKeyNames.CollectedDataTypeJsonKey].Value<string>())
                {
                    case JsonKeyNames.CollectedDataType_LayoutData:
                        return new LayoutData(descr);
                    case JsonKeyNames.CollectedDataType_SensorFeedData:
                        return new SensorDataSampleEvent(descr);
                    case JsonKeyNames.CollectedDataType_TrackingTagDetectionData:
                        return new TrackingTagDetectionData(descr);
                    // Unknown type tags fall through to the null result.
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
