using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Torverex.DistributedData
{
	/// <summary>
	/// Query historical data.
	/// </summary>
	public sealed class HistoricalDataQuery
	{
		private readonly IHistoricalDataAccessor _historicalDataAccessor;
		private readonly Dictionary<string, string> _parameters;
		/// <summary>
		/// When set, PerformAsync averages values over windows of this length, for example "5m".
		/// </summary>
		private string _window;
		/// <summary>
		/// Built up by NewerThan, OlderThan and ForDistributedObjectProperty; PerformAsync adds it
		/// to the where clause.
		/// </summary>
		private string _tagFilter = string.Empty;

		/// <summary>
		/// Create historical data query.
		/// </summary>
		/// <param name="historicalDataAccessor">The historical data accessor used to perform query on.</param>
		public HistoricalDataQuery(IHistoricalDataAccessor historicalDataAccessor)
		{
			_historicalDataAccessor = historicalDataAccessor;
			_parameters = new Dictionary<string, string>();
		}

		/// <summary>
		/// Filter by device ID.
		/// </summary>
		/// <param name="deviceId">The device ID to filter data retrieval query by.</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery DeviceFilter(string deviceId)
		{
			// Dictionary.Add throws on a duplicate key, so each filter can be applied at most once
			// per query.
			_parameters.Add("object", deviceId);
			return this;
		}

		/// <summary>
		/// Filter by starting time. Use current time minus some offset to indicate relative start time, e.g. now() - 5m = 5 minutes ago.
		/// </summary>
		/// <param name="start">Timespan start.</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery TimeStartFilter(string start)
		{
			_parameters.Add("time>", start);
			return this;
		}

		/// <summary>
		/// Filter by ending time. Use current time minus some offset to indicate end time, e.g. now() - 5m = 5 minutes ago.
		/// </summary>
		/// <param name="end">Timespan end.</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery TimeEndFilter(string end)
		{
			_parameters.Add("time<", end);
			return this;
		}

		/// <summary>
		/// Filter by property.
		/// </summary>
		/// <param name="property">The distributed object property to filter data retrieval query by.</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery PropertyFilter(string property)
		{
			_parameters.Add("property", property);
			return this;
		}

		/// <summary>
		/// Filter by data text.
		/// </summary>
		/// <param name="data">The data to filter data retrieval query by.</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery DataFilter(string data)
		{
			_parameters.Add("data", data);
			return this;
		}

		/// <summary>
		/// Perform time window over data.
		/// </summary>
		/// <param name="window">Window to apply when querying, e.g. 5m = 5 minutes</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery Window(string window)
		{
			_window = window;
			return this;
		}

		/// <summary>
		/// Filter by distributed object property.
		/// </summary>
		/// <typeparam name="TValueType">Type of values in the property.</typeparam>
		/// <param name="property">The distributed object to filter retrieved data by.</param>
		/// <param name="onAllObjects">Indicate if the property values for all objects should be retrieved or only for a specific object the property belongs to.</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery ForDistributedObjectProperty<TValueType>(IDistributedObjectProperty<TValueType> property, bool onAllObjects = false)
		{
			// Commas, equals signs and spaces are replaced because they are separators in line
			// protocol tags; the same replacement makes the filter match the stored tag values.
			var query = FilterByInternal("repo", property.Owner.Owner.Name.Replace(',', '_').Replace('=', '_').Replace(' ', '_'));
			if (!onAllObjects)
			{
				query = query.FilterByInternal("object", property.Owner.Identifier.Replace(',', '_').Replace('=', '_').Replace(' ', '_'));
			}
			return query.FilterByInternal("property", property.Name.Replace(',', '_').Replace('=', '_').Replace(' ', '_'));
		}
		/// <summary>
		/// Filter by time, anything written after this timestamp will be included in the query.
		/// </summary>
		/// <param name="timeStamp">Timestamp to use as filter.</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery NewerThan(DateTime timeStamp)
		{
			if (!string.IsNullOrEmpty(_tagFilter))
			{
				_tagFilter += " AND ";
			}
			// Nanoseconds since the epoch, matching the timestamps written by
			// WriteCustomDataPoint.
			_tagFilter += $"time > {((DateTimeOffset)timeStamp).ToUnixTimeMilliseconds() * 1000000}";
			return this;
		}

		/// <summary>
		/// Filter by time, anything written before this timestamp will be included in the query.
		/// </summary>
		/// <param name="timeStamp">Timestamp to use as filter.</param>
		/// <returns>Query with filter applied.</returns>
		public HistoricalDataQuery OlderThan(DateTime timeStamp)
		{
			if (!string.IsNullOrEmpty(_tagFilter))
			{
				_tagFilter += " AND ";
			}
			_tagFilter += $"time < {((DateTimeOffset)timeStamp).ToUnixTimeMilliseconds() * 1000000}";
			return this;
		}

		/// <summary>
		/// Perform query.
		/// </summary>
		/// <returns>Query with filter applied.</returns>
		public Task<HttpResponseMessage> PerformAsync()
		{
			string query;
			if (!string.IsNullOrEmpty(_window))
			{
				query = "SELECT MEAN(value)";
			}
			else
			{
				query = "SELECT *";
			}
			// Reads both the raw and the downsampled measurements, so results cover both the
			// recent full-resolution data and older hourly means.
			query += " from \"[[[DATABASE]]]\".\"rpdefault\".\"values\",\"[[[DATABASE]]]\".\"rpdownsampled\".\"downsampled_values\"";
			var parameters = "{";
			// Values are sent as bound parameters ($value0, $value1, ...) rather than spliced into
			// the query; only the keys go into the text.
			if (_parameters.Count > 0 || !string.IsNullOrEmpty(_tagFilter))
			{
				query += " where ";
				var iterationIndex = 0;
				foreach (var item in _parameters)
				{
					var isRelativeTime = item.Key.StartsWith("time") && Regex.IsMatch(item.Value ?? string.Empty, @"^\s*now\(\)(\s*[-+]\s*\d+(ns|u|µ|ms|s|m|h|d|w))?\s*$");
					query += item.Key + "=" + (isRelativeTime ? item.Value : "$value" + iterationIndex.ToString());
					// A null filter value is sent as an empty string.
					parameters += "\"value" + iterationIndex.ToString() + "\":\"" + JsonEncodedText.Encode(item.Value ?? string.Empty) + "\"";
					if (iterationIndex < _parameters.Count - 1)
					{
						query += " and ";
						parameters += ", ";
					}
					++iterationIndex;
				}
				if (!string.IsNullOrEmpty(_tagFilter))
				{
					query += (_parameters.Count > 0 ? " and " : string.Empty) + _tagFilter;
				}
			}
			if (!string.IsNullOrEmpty(_window))
			{
				// fill(none) leaves out windows that have no data rather than returning null rows.
				query += $" GROUP BY time({_window}) fill(none) ";
			}
			parameters += "}";
			return _historicalDataAccessor.QueryDataAsync(query, parameters);
		}

		private HistoricalDataQuery FilterByInternal(string tagKey, string tagValue)
		{
			if (!string.IsNullOrEmpty(_tagFilter))
			{
				_tagFilter += " AND ";
			}
			_tagFilter += "\"" + tagKey + "\" = '" + tagValue + "'";
			return this;
		}
	}
}
