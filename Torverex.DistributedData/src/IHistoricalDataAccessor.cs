using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Gives access to the history database: writes of data points and queries.
    /// </summary>
    public interface IHistoricalDataAccessor
    {
        /// <summary>
        /// Store a custom data point in the history database.
        /// </summary>
        void WriteCustomDataPoint<TValueType>(IDictionary<string, string> tags, TValueType value, DateTime? timestamp = null)
            where TValueType : struct, IComparable, IComparable<TValueType>, IConvertible, IEquatable<TValueType>, IFormattable;

        /// <summary>
        /// Store a custom data point in the history database.
        /// </summary>
        void WriteCustomDataPoint<TValueType>(string tags, TValueType value, DateTime? timestamp = null)
            where TValueType : struct, IComparable, IComparable<TValueType>, IConvertible, IEquatable<TValueType>, IFormattable;

        /// <summary>
        /// Sends data formatted in line protocol to be stored in the history database.
        /// </summary>
        Task<HttpResponseMessage> WriteRawDataAsync(Stream data);

        /// <summary>
        /// Retrieves data from the history database.
        /// </summary>
        Task<HttpResponseMessage> QueryDataAsync(string query, string parameters);

        /// <summary>
        /// Retrieves data from the history database with a raw form post.
        /// </summary>
        Task<HttpResponseMessage> QueryRawDataAsync(Stream data);
    }

    /// <summary>
    /// The property-facing side of a historical data accessor.
    /// </summary>
    internal interface IHistoricalDataAccessorInternal
    {
        /// <summary>
        /// Queues a new value of a historized property.
        /// </summary>
        void WriteDataPoint(IDistributedObjectPropertyInternal property, string value);
    }
}
