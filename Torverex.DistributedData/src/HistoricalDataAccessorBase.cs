using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Torverex.DistributedData
{
	/// <summary>
	/// Base class for historical data accessor implementations.
	/// </summary>
	public abstract class HistoricalDataAccessorBase : IHistoricalDataAccessorInternal, IHistoricalDataAccessor, IDisposable
	{
		/// <summary>
		/// Caps the readiness wait in EnsureInfluxServerReady: with a 1 second pause per attempt,
		/// setup waits about 20 seconds at most before going on to create the database.
		/// </summary>
		private const int MaxRetries = 20;
		private readonly Guid _instanceId;
		private readonly Func<HttpClient> _httpClientFactory;
		private readonly bool _isHttpClientOwner;
		private readonly SemaphoreSlim _clientSetupSemaphore;
		private readonly CancellationTokenSource _periodicUpdateCancellation;
		private readonly BlockingCollection<string> _valuesToWrite;
		private readonly Thread _writeThread;
		private HttpClient _httpClient;
		private string _authContentPrefix;
		private string _authBearerRequest;
		private AuthenticationHeaderValue _authBearerToken;
		private DateTime _bearerTokenExpiry;
		private string _writeEndpoint;
		private string _queryEndpoint;
		private string _pingEndpoint;
		private string _databaseParameter;
		private bool _isEnabled;

		/// <summary>
		/// The factory is kept so an owned client can be replaced during setup. The writer thread
		/// and the token refresh loop start here, before any setup has run, so queued values are
		/// dropped until setup turns the accessor on.
		/// </summary>
		protected HistoricalDataAccessorBase(Guid instanceId, Func<HttpClient> httpClientFactory, bool isHttpClientOwner)
		{
			_instanceId = instanceId;
			_httpClientFactory = httpClientFactory;
			_httpClient = httpClientFactory();
			_isHttpClientOwner = isHttpClientOwner;
			_clientSetupSemaphore = new SemaphoreSlim(1, 1);
			_periodicUpdateCancellation = new CancellationTokenSource();
			_valuesToWrite = new BlockingCollection<string>();
			_writeThread = new Thread(WriteHistory) { Name = "History Writer Thread" };
			_authContentPrefix = string.Empty;
			_bearerTokenExpiry = DateTime.MinValue;
			_writeEndpoint = "/write";
			_queryEndpoint = "/query";
			_databaseParameter = string.Empty;
			// Fire-and-forget; cancellation from OnDispose ends the loop, and the exception that
			// Task.Delay throws on cancel is swallowed inside.
			_ = DoPeriodicUpdatesAsync(TimeSpan.FromMinutes(1), _periodicUpdateCancellation.Token);
			_writeThread.Start();
		}

		/// <summary>
		/// Dispose the historical data accessor.
		/// </summary>
		public void Dispose()
		{
			OnDispose();
		}

		/// <summary>
		/// Store a custom data point in the history database.
		/// </summary>
		/// <typeparam name="TValueType">The value type of the custom data point.</typeparam>
		/// <param name="tags">Tags to associate with the custom data point.</param>
		/// <param name="value">The value of the custom data point.</param>
		/// <param name="timestamp">Optional timestamp to associate with the custom data point.</param>
		public void WriteCustomDataPoint<TValueType>(IDictionary<string, string> tags, TValueType value, DateTime? timestamp = null)
			where TValueType : struct, IComparable, IComparable<TValueType>, IConvertible, IEquatable<TValueType>, IFormattable
		{
			var tagBuilder = new StringBuilder();
			var firstTag = true;
			foreach (var tag in tags)
			{
				if (!firstTag)
				{
					tagBuilder.Append(',');
				}
				tagBuilder.Append(tag.Key);
				tagBuilder.Append('=');
				tagBuilder.Append(tag.Value);
				firstTag = false;
			}
			WriteCustomDataPoint(tagBuilder.ToString(), value, timestamp);
		}

		/// <summary>
		/// Store a custom data point in the history database.
		/// </summary>
		/// <typeparam name="TValueType">The value type of the custom data point.</typeparam>
		/// <param name="tags">Tags to associate with the custom data point.</param>
		/// <param name="value">The value of the custom data point.</param>
		/// <param name="timestamp">Optional timestamp to associate with the custom data point.</param>
		public void WriteCustomDataPoint<TValueType>(string tags, TValueType value, DateTime? timestamp = null)
			where TValueType : struct, IComparable, IComparable<TValueType>, IConvertible, IEquatable<TValueType>, IFormattable
		{
			// Line protocol timestamps are in nanoseconds, so milliseconds are scaled by 1000000;
			// 1.5 seconds after the epoch becomes 1500000000. Precision below one millisecond is
			// lost.
			var tsString = timestamp is not null ? string.Format(" {0}", ((DateTimeOffset)timestamp.Value).ToUnixTimeMilliseconds() * 1000000) : string.Empty;
			// Once CompleteAdding has run, TryAdd would throw, so values written after dispose are
			// silently dropped.
			if (!_valuesToWrite.IsAddingCompleted)
			{
				// With no tags the point goes to the bare "values" measurement; otherwise the tags
				// follow a comma, as line protocol requires.
				_valuesToWrite.TryAdd(string.IsNullOrEmpty(tags) ? $"values value={value.ToString(CultureInfo.InvariantCulture)}{tsString}" : $"values,{tags} value={value.ToString(CultureInfo.InvariantCulture)}{tsString}");
			}
		}

		/// <summary>
		/// Sends data to be stored in the history database.
		/// </summary>
		/// <param name="data">The data to be stored formatted in InfluxDB line protocol.</param>
		/// <returns>Task with http response.</returns>
		public async Task<HttpResponseMessage> WriteRawDataAsync(Stream data)
		{
			if (_isEnabled)
			{
				try
				{
					// The semaphore is also held by setup while it swaps the client and endpoints,
					// so a write never sees a half-configured client.
					await _clientSetupSemaphore.WaitAsync();
					// StreamContent takes the caller's stream; it is not disposed here.
					var response = await _httpClient.PostAsync(_writeEndpoint + _databaseParameter, new StreamContent(data));
					return response;
				}
				catch (Exception)
				{
					return null;
				}
				finally
				{
					_clientSetupSemaphore.Release();
				}
			}
			return null;
		}

		/// <summary>
		/// Retrieves data from the history database.
		/// </summary>
		/// <param name="query">Parameterized query to fetch the data.</param>
		/// <param name="parameters">The parameters of the query encoded as a JSON object where keys are the parameter names.</param>
		/// <returns>Task with http response.</returns>
		public async Task<HttpResponseMessage> QueryDataAsync(string query, string parameters)
		{
			if (!_isEnabled)
			{
				return null;
			}

			// The placeholder is only replaced in direct database mode; in data hub mode
			// _databaseParameter stays empty and the placeholder is passed through unchanged.
			if (!string.IsNullOrEmpty(_databaseParameter))
			{
				query = query.Replace("[[[DATABASE]]]", $"sl_{_instanceId.ToString("N").Substring(0, 8)}");
			}

			try
			{
				var content = new StringContent(_authContentPrefix + "q=" + EncodeFormUrlData(query) + "&params=" + EncodeFormUrlData(parameters), Encoding.UTF8, "application/x-www-form-urlencoded");
				// If WaitAsync itself throws, the finally still releases, which can raise the
				// count above one.
				await _clientSetupSemaphore.WaitAsync();
				var response = await _httpClient.PostAsync(_queryEndpoint, content);
				return response;
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				_clientSetupSemaphore.Release();
			}
		}

		/// <summary>
		/// Retrieves data from the history database.
		/// </summary>
		/// <param name="data">The raw http form post data for the query. The parameters need to be provided in line with the data.</param>
		/// <returns>Task with http response.</returns>
		public async Task<HttpResponseMessage> QueryRawDataAsync(Stream data)
		{
			if (!_isEnabled)
			{
				return null;
			}

			// The stream is read fully before the semaphore is taken, so a slow reader does not
			// block other requests.
			string query;
			using (var sr = new StreamReader(data))
			{
				query = await sr.ReadToEndAsync();
			}

			if (!string.IsNullOrEmpty(_databaseParameter))
			{
				query = query.Replace("[[[DATABASE]]]", $"sl_{_instanceId.ToString("N").Substring(0, 8)}");
			}

			try
			{
				await _clientSetupSemaphore.WaitAsync();
				// In direct database mode the prefix carries "u=...&p=...&" form fields, so the
				// caller's data must start with its own form fields to follow it.
				var response = await _httpClient.PostAsync(_queryEndpoint, new StringContent(_authContentPrefix + query, Encoding.UTF8, "application/x-www-form-urlencoded"));
				return response;
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				_clientSetupSemaphore.Release();
			}
		}

		/// <inheritdoc/>
		void IHistoricalDataAccessorInternal.WriteDataPoint(IDistributedObjectPropertyInternal property, string value)
		{
			if (!_valuesToWrite.IsAddingCompleted)
			{
				// Commas are turned into dots so a value written with a decimal comma parses as a
				// number; this also mangles string values that contain commas.
				_valuesToWrite.TryAdd($"values,{property.HistoryMeasurementTags} value={value.Replace(",", ".")}");
			}
		}

		/// <summary>
		/// On dispose callback.
		/// </summary>
		protected virtual void OnDispose()
		{
			// Stop periodic updates
			_valuesToWrite.CompleteAdding();
			_periodicUpdateCancellation.Cancel();
			// The writer may still post one last batch here, so the client is disposed only after
			// the thread has ended.
			_writeThread.Join();
			if (_isHttpClientOwner)
			{
				_httpClient.Dispose();
			}
		}

		/// <summary>
		/// Setup historical accessor.
		/// </summary>
		/// <param name="isEnabled">Whether the historical data collection is enabled.</param>
		/// <param name="baseUri">Database connection base uri. If not set the InfluxDB default of http://127.0.0.1:8086 will be used.</param>
		/// <param name="useDatahubEndpoint">If true, the accessor will be set up to use the Torverex.Frameworks.DataHub endpoint.</param>
		/// <param name="userName">InfluxDB user name. If not set, no user name based authentication will be done.</param>
		/// <param name="password">InfluxDB password. If not set, no password based authentication will be done.</param>
		/// <param name="dataDownsampleAge">Age of data in which to keep the original samples. For example, with 5 seconds sample interval, setting this to 1d means that after 1 day the resolution of the data is reduced from 5 seconds to 1 hour. Default is 1d.</param>
		/// <param name="dataRetentionAge">Age of downsampled data in which to discard data. For example, setting this to 90d means that data that is older than 90 days from current time according to the service is deleted. Default is 90d.</param>
		/// <param name="millisecondsDelay">Optional delay before accessor setup, can be used to keep database connection out of performance critical initialization path.</param>
		protected void SetupClient(bool isEnabled, string baseUri, bool useDatahubEndpoint, string userName = null, string password = null, string dataDownsampleAge = "1d", string dataRetentionAge = "90d", int millisecondsDelay = 0)
		{
			// Runs in the background so the caller is not held up by the server ping, which can
			// last up to about 20 seconds.
			_ = Task.Run(async () =>
			{
				if (millisecondsDelay > 0)
				{
					await Task.Delay(millisecondsDelay);
				}
				// A zero timeout means a setup call made while the client is busy or being set up
				// is skipped rather than queued.
				if (!await _clientSetupSemaphore.WaitAsync(0))
				{
					return;
				}

				// All state is reset under the semaphore, so a second setup call fully replaces
				// the first; disabling clears auth and endpoints too.
				_isEnabled = false;
				_authContentPrefix = string.Empty;
				_authBearerRequest = null;
				_authBearerToken = null;
				_bearerTokenExpiry = DateTime.MinValue;
				_writeEndpoint = "/write";
				_queryEndpoint = "/query";
				_pingEndpoint = "/ping";
				_databaseParameter = string.Empty;

				try
				{
					if (isEnabled)
					{
						_isEnabled = true;

						if (useDatahubEndpoint)
						{
							_writeEndpoint = "/api/history/writeraw";
							_queryEndpoint = "/api/history/queryraw";

							// A client not owned by this accessor keeps its own base address;
							// baseUri is then ignored.
							if (_isHttpClientOwner)
							{
								_httpClient?.Dispose();
								_httpClient = _httpClientFactory();
								// In data hub mode no default address is applied, so a null or
								// empty baseUri makes the Uri constructor throw, and setup ends
								// with the accessor left enabled.
								_httpClient.BaseAddress = new Uri(baseUri);
							}

							if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
							{
								// JsonEncodedText escapes quotes and control characters so the
								// credentials cannot break the JSON body.
								_authBearerRequest = "{ \"username\": \"" + JsonEncodedText.Encode(userName) + "\", \"password\": \"" + JsonEncodedText.Encode(password) + "\" }";
								await UpdateBearerTokenIfNeeded(CancellationToken.None);
							}
						}
						else
						{
							// The database name uses the first 8 hex digits of the instance id;
							// for example 0f3a9c12-... gives "sl_0f3a9c12".
							_databaseParameter = $"?db=sl_{_instanceId.ToString("N").Substring(0, 8)}";

							if (_isHttpClientOwner)
							{
								_httpClient?.Dispose();
								_httpClient = _httpClientFactory();
								_httpClient.BaseAddress = new Uri(!string.IsNullOrWhiteSpace(baseUri) ? baseUri : "http://127.0.0.1:8086");
							}

							if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(password))
							{
								// Credentials go in the form body for queries and in the query
								// string for writes, because writes send line protocol as the
								// body.
								_authContentPrefix = "u=" + EncodeFormUrlData(userName) + "&p=" + EncodeFormUrlData(password) + "&";
								_databaseParameter = "?u=" + EncodeFormUrlData(userName) + "&p=" + EncodeFormUrlData(password) + $"&db=sl_{_instanceId.ToString("N").Substring(0, 8)}";
							}

							// Waits for the ping to succeed, or for the retries to run out, before
							// the first database statement is sent.
							await EnsureInfluxServerReady();
							await CreateDatabaseIfNeeded(dataDownsampleAge, dataRetentionAge);
						}
					}
				}
				finally
				{
					_clientSetupSemaphore.Release();
				}
			} );
		}

		private void WriteHistory()
		{
			var combinedData = new StringBuilder();
			foreach (var value in _valuesToWrite.GetConsumingEnumerable())
			{
				// When more than one item is queued, everything available is combined into a
				// single newline-separated request; a lone item is sent on its own.
				if (_valuesToWrite.TryTake(out var nextValue))
				{
					combinedData.Clear();
					combinedData.Append(value);
					combinedData.Append('\n');
					combinedData.Append(nextValue);
					while (_valuesToWrite.TryTake(out nextValue))
					{
						combinedData.Append('\n');
						combinedData.Append(nextValue);
					}
					if (_isEnabled)
					{
						try
						{
							// A synchronous wait is used because this runs on a dedicated thread;
							// it also waits out a setup in progress.
							_clientSetupSemaphore.Wait();
							// Failed posts are discarded; points are never requeued.
							_httpClient.PostAsync(_writeEndpoint + _databaseParameter, new StringContent(combinedData.ToString(), Encoding.UTF8)).Result.Dispose();
						}
						catch (Exception)
						{
						}
						finally
						{
							_clientSetupSemaphore.Release();
						}
					}
				}
				else if (_isEnabled)
				{
					try
					{
						_clientSetupSemaphore.Wait();
						_httpClient.PostAsync(_writeEndpoint + _databaseParameter, new StringContent(value, Encoding.UTF8)).Result.Dispose();
					}
					catch (Exception)
					{
					}
					finally
					{
						_clientSetupSemaphore.Release();
					}
				}
			}
		}

		private async Task EnsureInfluxServerReady()
		{
			var retryLoop = 0;
			var isServerReady = false;
			while (retryLoop < MaxRetries && !isServerReady)
			{
				try
				{
					var pingResponse = await _httpClient.GetAsync(_pingEndpoint);
					if (pingResponse.IsSuccessStatusCode)
					{
						isServerReady = true;
					}
					pingResponse.Dispose();
				}
				catch (Exception)
				{
					// Ignore, historical data accessor processes only when running
				}
				// The delay runs even after a successful ping, so setup always waits at least one
				// second.
				await Task.Delay(1000);
				++retryLoop;
			}
		}

		private async Task CreateDatabaseIfNeeded(string dataDownsampleAge, string dataRetentionAge)
		{
			var database = $"sl_{_instanceId.ToString("N").Substring(0, 8)}";
			try
			{
				var showDbResponse = await _httpClient.PostAsync(_queryEndpoint, new StringContent(_authContentPrefix + "q=show databases", Encoding.UTF8, "application/x-www-form-urlencoded"));
				if (showDbResponse.IsSuccessStatusCode)
				{
					var content = await showDbResponse.Content.ReadAsStringAsync();
					showDbResponse.Dispose();
					// This is a plain substring test, so another database whose name contains this
					// one also counts as a match.
					if (content.Contains(database)) // Don't need to create anything, we have the database
					{
						return;
					}
				}
				else
				{
					showDbResponse.Dispose();
				}

				// The default policy's duration is the downsample age, so raw samples expire after
				// it. The retention policy and the continuous query below are only created when
				// the database is new.
				var response = await _httpClient.PostAsync(_queryEndpoint, new StringContent(_authContentPrefix + $"q=create database \"{database}\" with duration {dataDownsampleAge} replication 1 name \"rpdefault\"", Encoding.UTF8, "application/x-www-form-urlencoded"));
				if (!response.IsSuccessStatusCode)
				{
					response.Dispose();
					return;
				}
				response.Dispose();
				response = await _httpClient.PostAsync(_queryEndpoint, new StringContent(_authContentPrefix + $"q=create retention policy \"rpdownsampled\" on \"{database}\" duration {dataRetentionAge} replication 1", Encoding.UTF8, "application/x-www-form-urlencoded"));
				if (!response.IsSuccessStatusCode)
				{
					response.Dispose();
					return;
				}
				response.Dispose();
				// Hourly means over all tags go into the downsampled policy; group by "*" keeps
				// each series separate.
				response = await _httpClient.PostAsync(_queryEndpoint, new StringContent(_authContentPrefix + "q=create continuous query \"cq_1h\" on \"" + database + "\" begin\n" +
					"select mean(\"value\") as \"value\" into \"rpdownsampled\".\"downsampled_values\" from \"values\" group by time(1h),*\nend", Encoding.UTF8, "application/x-www-form-urlencoded"));
				if (!response.IsSuccessStatusCode)
				{
					response.Dispose();
					return;
				}
				response.Dispose();
			}
			catch (Exception)
			{
				// Ignore, historical data accessor processes only when running
			}
		}

		private async Task UpdateBearerTokenIfNeeded(CancellationToken cancellationToken)
		{
			// Refreshes 5 minutes before expiry. The expiry starts at MinValue, so the first call
			// always logs in.
			if (_authBearerRequest is not null &&
				_bearerTokenExpiry <= DateTime.UtcNow + TimeSpan.FromMinutes(5)) // Has expired or will expire in the next 5 minutes
			{
				var content = new StringContent(_authBearerRequest, Encoding.UTF8, "application/json");
				try
				{
					var authResponse = await _httpClient.PostAsync("/api/auth/login", content, cancellationToken);
					if (authResponse.IsSuccessStatusCode)
					{
						// Only a header this accessor set is cleared, so an Authorization header
						// supplied with the client is kept.
						if (_httpClient.DefaultRequestHeaders.Authorization is not null && _httpClient.DefaultRequestHeaders.Authorization == _authBearerToken)
						{
							_httpClient.DefaultRequestHeaders.Authorization = null;
						}
						var hasStatus = false;
						var hasToken = false;
						using (var json = JsonDocument.Parse(await authResponse.Content.ReadAsStringAsync()))
						{
							foreach (var item in json.RootElement.EnumerateObject())
							{
								if (item.Name == "expires")
								{
									if (item.Value.ValueKind == JsonValueKind.String)
									{
										// Parsed as UTC, so the result can be compared against
										// UtcNow.
										_bearerTokenExpiry = DateTime.Parse(item.Value.GetString(), CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
										hasStatus = true;
									}
								}
								if (item.Name == "token")
								{
									if (item.Value.ValueKind == JsonValueKind.String)
									{
										_authBearerToken = new AuthenticationHeaderValue("bearer", item.Value.GetString());
										hasToken = true;
									}
								}
							}
						}
						// The header is set only when both the expiry and the token were found;
						// otherwise requests go out without one.
						if (hasStatus && hasToken && _httpClient.DefaultRequestHeaders.Authorization is null)
						{
							_httpClient.DefaultRequestHeaders.Authorization = _authBearerToken;
						}
					}
				}
				catch (Exception)
				{
					// Ignore, will try next time
				}
			}
		}

		private async Task DoPeriodicUpdatesAsync(TimeSpan interval, CancellationToken cancellationToken)
		{
			try
			{
				while (!cancellationToken.IsCancellationRequested)
				{
					await UpdateBearerTokenIfNeeded(cancellationToken);
					await Task.Delay(interval, cancellationToken);
				}
			}
			catch (Exception)
			{
				// Ignore errors, historical data accessor processes only when running
			}
		}

		private static string EncodeFormUrlData(string data)
		{
			if (!string.IsNullOrEmpty(data))
			{
				// Form encoding uses "+" for spaces where Uri.EscapeDataString gives "%20".
				return Uri.EscapeDataString(data).Replace("%20", "+");
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
