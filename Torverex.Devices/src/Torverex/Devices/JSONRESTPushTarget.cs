using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Torverex.Devices.DataCollection;
using Newtonsoft.Json.Linq;
using RestSharp.Extensions.MonoHttp;

namespace Torverex.Devices
{
	/// <summary>
	///     <see cref="Interfaces.IDataCollector" /> <see cref="DataTargetType.JSONREST" /> implementation.
	/// </summary>
	/// <inheritdoc />
	/// <seealso cref="Interfaces.IDataCollector" />
	/// <seealso cref="DataCollection.DataTarget" />
	internal sealed class JSONRESTPushTarget : DataTarget
	{
		private enum AccessStatus
		{
			Disconnected = 0,
			Connecting = 1,
			Authenticating = 2,
			Authenticated = 3,
			Failed = 4,
			Refreshing = 5
		}

		/// <summary>
		///     Stores the server URL.
		/// </summary>
		private readonly string _serverUrl;

		/// <summary>
		///     Stores the path used to request the authentication URL.
		/// </summary>
		private readonly string _loginPath;

		/// <summary>
		///     Stores the authentication URL.
		/// </summary>
		private string _authenticationUrl;

		/// <summary>
		///     Stores the username.
		/// </summary>
		private readonly string _username;

		/// <summary>
		///     Stores the password.
		/// </summary>
		private readonly string _password;

		/// <summary>
		///     Stores the deviceID.
		/// </summary>
		private readonly string _deviceId;

		/// <summary>
		///     Stores the site identifier used for configuration pushes.
		/// </summary>
		private readonly string _siteId;

		/// <summary>
		///     Stores the MAC address.
		/// </summary>
		private readonly string _macAddress;

		/// <summary>
		///     Stores the client identifier.
		/// </summary>
		private readonly string _clientId;

		/// <summary>
		///     Stores the client secret.
		/// </summary>
		private readonly string _clientSecret;

		/// <summary>
		///     Store the time when the access token should be refreshed.
		/// </summary>
		private DateTime _refreshTime = DateTime.MaxValue;

		/// <summary>
		///     Store the time when the access token expires.
		/// </summary>
		private DateTime _expiryTime = DateTime.MaxValue;

		/// <summary>
		///     Store the access token.
		/// </summary>
		private string _accessToken;

		/// <summary>
		///     Stores the current access state.
		/// </summary>
		private AccessStatus _status;

		/// <summary>
		///     Initializes a new instance of the <see cref="JSONRESTPushTarget" /> class.
		/// </summary>
		/// <param name="propData">JSON string representing Data Collection target properties.</param>
		/// <remarks>
		///     Starts a new thread that requests the authentication URL and logs in.
		/// </remarks>
		public JSONRESTPushTarget(string propData)
			: base(propData)
		{
			// The status stays Disconnected if any required property is missing or the JSON does
			// not parse, since the exception is swallowed and no login thread is started.
			_status = AccessStatus.Disconnected;
			try
			{
				var jobject = JObject.Parse(propData);
				_serverUrl = jobject[CXX.E(72393)].Value<string>();
				_loginPath = jobject[CXX.E(72402)].Value<string>();
				_username = jobject[CXX.E(72423)].Value<string>();
				_password = jobject[CXX.E(72440)].Value<string>();
				_deviceId = jobject[CXX.E(71095)].Value<string>();
				_siteId = jobject[CXX.E(9362)].Value<string>();
				_macAddress = jobject[CXX.E(71071)].Value<string>();
				// Client id and secret are optional; when either is absent Authenticate sends the
				// other grant form instead of client credentials.
				_clientId = jobject[CXX.E(72465)]?.Value<string>();
				_clientSecret = jobject[CXX.E(72482)]?.Value<string>();
				_status = AccessStatus.Connecting;
				// Login runs on a background thread so construction never blocks on the network
				// and the thread cannot keep the process alive.
				new System.Threading.Thread(RequestAuthenticationUrl)
				{
					Name = CXX.E(72499),
					IsBackground = true
				}.Start();
			}
			catch (Exception)
			{
				// ignore
			}
		}

		/// <summary>
		///     Sends data to Push JSON REST API.
		/// </summary>
		/// <param name="data">
		///     Data to send with each data type in an order of message to go.
		///     <list type="bullet">
		///         <item><term>Configuration</term><description>Device Configuration will always go first</description></item>
		///         <item>Measures the MeasureTypes enumerated in SensorTypes</item>
		///     </list>
		/// </param>
		/// <inheritdoc />
		public override bool PushData(IReadOnlyCollection<CollectedData> data)
		{
			var now = DateTime.Now;
			// A refresh starts after a failed login, or once an authenticated session passes its
			// refresh time, which is set to half the token lifetime.
			if (_status == AccessStatus.Failed || (_status == AccessStatus.Authenticated && now > _refreshTime))
			{
				var previousStatus = _status;
				_status = AccessStatus.Refreshing;
				var authThread = new System.Threading.Thread(Authenticate)
				{
					Name = CXX.E(71028),
					IsBackground = true
				};
				// Past the expiry time the current token is no longer usable, so this push is
				// refused rather than sent with it; before expiry the old token keeps being used
				// while the refresh runs.
				if (previousStatus == AccessStatus.Failed || now > _expiryTime)
				{
					_status = AccessStatus.Authenticating;
					authThread.Start();
					return false;
				}

				authThread.Start();
			}

			// Only the last configuration item in the batch is kept if several are present.
			string configMsg = null;
			var sensorMsgs = new JArray();
			foreach (var cObject in data)
			{
				switch (cObject.DataType)
				{
					case CollectedDataType.Configuration:
						configMsg = cObject.ToJsonString();
						break;
					case CollectedDataType.SensorData:
						// SensorData items are expected to be BEX instances; any other runtime
						// type throws InvalidCastException here and escapes PushData.
						var sdObject = (BEX) cObject;
						sensorMsgs.Add(new JObject
						{
							[CXX.E(71071)] = _macAddress,
							[CXX.E(71084)] = sdObject.SensorType.ToString(),
							[CXX.E(71095)] = _deviceId,
							[CXX.E(71112)] = sdObject.SourceDevice.ToString(),
							[CXX.E(71129)] = sdObject.Timestamp
							                         .ToUniversalTime()
							                         .ToString(CXX.E(71138), System.Globalization
							                                                       .DateTimeFormatInfo.InvariantInfo),
							[CXX.E(71191)] = string.Format(CXX.E(3267), sdObject.SourceDevice, sdObject.SensorIndex),
							[CXX.E(30874)] = sdObject.Value,
							[CXX.E(71208)] = CXX.E(71225)
						});
						break;
					case CollectedDataType.TrackingTagDetection:
						var ttdObject = (EMX) cObject;
						sensorMsgs.Add(new JObject
						{
							[CXX.E(71071)] = _macAddress,
							[CXX.E(71084)] = ttdObject.TagType,
							[CXX.E(71095)] = _deviceId,
							[CXX.E(71112)] = ttdObject.DetectorDevice.ToString(),
							[CXX.E(71129)] = ttdObject.Timestamp
							                          .ToUniversalTime()
							                          .ToString(CXX.E(71138), System.Globalization
							                                                        .DateTimeFormatInfo.InvariantInfo),
							[CXX.E(71191)] = ttdObject.TagAddress.Replace(':', '-'),
							[CXX.E(30874)] = ttdObject.DistanceIndicator,
							[CXX.E(71208)] = CXX.E(71225)
						});
						break;
				}
			}

			if (configMsg != null)
			{
				try
				{
					// The configuration is sent before the sensor array, so a failed configuration
					// push returns false without sending any readings.
					PushRequest(CXX.E(71246) + _serverUrl + CXX.E(71263) + _siteId + CXX.E(71288),
					      CXX.E(71303), configMsg);
				}
				catch (Exception)
				{
					return false;
				}
			}

			if (sensorMsgs.Count > 0)
			{
				try
				{
					// Trim removes braces only at the very ends of the serialized text, and an
					// array serializes with square brackets at its ends.
					PushRequest(
						CXX.E(71246) + _serverUrl + CXX.E(71314), CXX.E(71345),
						sensorMsgs.ToString(Newtonsoft.Json.Formatting.None).Trim('{', '}'));
				}
				catch (Exception)
				{
					return false;
				}
			}

			// Data was correctly pushed
			return true;
		}

		/// <summary>
		///     Returns the connection status of this Data Push REST target.
		/// </summary>
		/// <returns>Text describing the current connection state.</returns>
		/// <inheritdoc />
		public override string GetConnectionStatus()
		{
			switch (_status)
			{
				case AccessStatus.Connecting:
					return CXX.E(71354);
				case AccessStatus.Authenticating:
					return CXX.E(71423);
				case AccessStatus.Authenticated:
				// Refreshing reports the same text as Authenticated because the previous token is
				// still used while the refresh runs.
				case AccessStatus.Refreshing:
					return CXX.E(71492);
				case AccessStatus.Failed:
					return CXX.E(71559);
				default:
					return CXX.E(71646);
			}
		}

		/// <summary>
		///     Retrieves the authentication URL and then logs in.
		/// </summary>
		private void RequestAuthenticationUrl()
		{
			try
			{
				// An exception while fetching or parsing the login response sets the status
				// Failed, so PushData starts a new login, which fetches the URL again.
				var getToken = SendRequest(CXX.E(71246) + _serverUrl + _loginPath, CXX.E(71753));

				var returnedJSON = JObject.Parse(getToken);
				_authenticationUrl = returnedJSON[CXX.E(71760)]?.Value<string>();
				if (string.IsNullOrEmpty(_authenticationUrl))
				{
					_status = AccessStatus.Disconnected;
					return;
				}

				_status = AccessStatus.Authenticating;
				Authenticate();
			}
			catch (Exception)
			{
				_status = AccessStatus.Failed;
			}
		}

		/// <summary>
		///     Logs in at the authentication URL and stores the access token and its expiry.
		/// </summary>
		private void Authenticate()
		{
			// The credentials are URL-encoded so characters such as '&' or '=' in them cannot
			// split the form body into extra fields.
			var url = CXX.E(71789) + HttpUtility.UrlEncode(_username) + CXX.E(71810)
			                     + HttpUtility.UrlEncode(_password);
			if (string.IsNullOrEmpty(_clientId) || string.IsNullOrEmpty(_clientSecret))
			{
				url += CXX.E(71841);
			}
			else
			{
				url += CXX.E(71902) + HttpUtility.UrlEncode(_clientId) +
				       CXX.E(71963) + HttpUtility.UrlEncode(_clientSecret);
			}

			try
			{
				if (string.IsNullOrEmpty(_authenticationUrl))
				{
					RequestAuthenticationUrl();
					return;
				}

				var response = SendRequest(_authenticationUrl, CXX.E(71345), url);
				// The response is read as JSON only when it starts with the expected prefix;
				// otherwise it is parsed as a '&'-separated query string.
				if (response.StartsWith(CXX.E(70930), StringComparison.Ordinal))
				{
					// Response is JSON
					var json = JObject.Parse(response);
					// Two alternative key names are accepted for the lifetime in seconds.
					var getExpire = json[CXX.E(71984)] ?? json[CXX.E(71999)];
					_accessToken = json[CXX.E(72020)]?.Value<string>();

					if (getExpire != null)
					{
						// Convert Expires from TimeSpan to DateTime
						var seconds = getExpire.Value<int>();
						_expiryTime = DateTime.Now.AddSeconds(seconds);
						// The refresh time is half the lifetime; for 3600 seconds, expiry is in
						// one hour and refresh in 30 minutes.
						_refreshTime = DateTime.Now.AddSeconds(seconds >> 1);
					}
				}
				else if (response.Contains('&'))
				{
					// Response is a string to URL query
					foreach (var argument in response.Split('&'))
					{
						var eqIdx = argument.IndexOf('=');
						// Pieces without '=' are skipped, and a value may itself contain '='
						// because only the first one splits key from value.
						if (eqIdx == -1) continue;
						var key = argument.Substring(0, eqIdx);
						var value = argument.Substring(eqIdx + 1);
						if (key == CXX.E(72020))
						{
							_accessToken = value;
						}
						else if (key == CXX.E(71984) || key == CXX.E(71999))
						{
							// A lifetime that is not an integer is ignored and the previous expiry
							// and refresh times stay.
							if (!int.TryParse(value, out var seconds))
							{
								continue;
							}

							_expiryTime = DateTime.Now.AddSeconds(seconds);
							_refreshTime = DateTime.Now.AddSeconds(seconds >> 1);
						}
					}
				}

				// Without a token the status is left unchanged, so a login that returns no token
				// never reaches Authenticated.
				if (!string.IsNullOrEmpty(_accessToken))
				{
					_status = AccessStatus.Authenticated;
				}
			}
			catch (Exception)
			{
				// Failed makes the next PushData call start a new login.
				_status = AccessStatus.Failed;
			}
		}

		/// <summary>
		///     Send a GET/POST request to a specified URL.
		/// </summary>
		/// <param name="url">URL to which the request is to be sent</param>
		/// <param name="method">HTTP method</param>
		/// <param name="POSTdata">Only done for POST methods, this is the POST data sent with the POST request</param>
		/// <returns>Result string of the query.</returns>
		/// <exception cref="WebException">
		///     You must specify an HTTP request, or for any other exceptions that occur while
		///     executing request
		/// </exception>
		private static string SendRequest(
			string url, string method = "POST", string POSTdata = null)
		{
			// For the GET method the data is appended to the URL, and it is also written as the
			// request body below.
			if (method == CXX.E(71753) && !string.IsNullOrWhiteSpace(POSTdata))
				url += CXX.E(72045) + POSTdata;
			// Create a new request from URL
			var request =
				WebRequest.Create(url) as HttpWebRequest ??
				throw new WebException(CXX.E(72048));

			request.Method = method;
			request.ContentType = CXX.E(72105);
			request.Expect = null;
			// Login calls use a 5 second timeout, shorter than the 15 seconds used for data
			// pushes.
			request.Timeout = 5000;

			if (!string.IsNullOrWhiteSpace(POSTdata))
			{
				var data = System.Text.Encoding.UTF8.GetBytes(POSTdata.ToString());
				request.ContentLength = data.Length;
				using (var stream = request.GetRequestStream())
				{
					stream.Write(data, 0, data.Length);
				}
			}
			else
			{
				request.ContentLength = 0;
			}

			// Get the response back from request.
			var response = request.GetResponse() as HttpWebResponse ??
			               throw new WebException(CXX.E(72174));
			using (var stream = response.GetResponseStream())
			{
				if (stream is null)
					throw new WebException(CXX.E(72247));

				// Read the stream result from response and return it as string.
				using (var reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}

		/// <summary>
		///     Send a POST request to a specified URL
		/// </summary>
		/// <param name="url">URL to which the request is to be sent</param>
		/// <param name="method">HTTP method</param>
		/// <param name="POSTdata">Only done for POST methods, this is the POST data sent with the POST request</param>
		/// <exception cref="WebException">
		///     You must specify an HTTP request, or for any other exceptions that occur while
		///     executing request
		/// </exception>
		private void PushRequest(
			string url, string method, string POSTdata = null)
		{
			if (method == CXX.E(71753) && !string.IsNullOrWhiteSpace(POSTdata))
				url += CXX.E(72045) + POSTdata;
			var request =
				WebRequest.Create(url) as HttpWebRequest ??
				throw new WebException(CXX.E(72048));

			request.Method = method;
			request.Expect = null;
			request.Timeout = 15000;

			// The bearer header is sent only once a token exists; before login the request goes
			// without it.
			if (!string.IsNullOrEmpty(_accessToken))
				request.Headers.Add(CXX.E(72318), CXX.E(72345) + _accessToken);

			if (!string.IsNullOrWhiteSpace(POSTdata))
			{
				request.ContentType = CXX.E(72360);
				var data = System.Text.Encoding.UTF8.GetBytes(POSTdata);
				request.ContentLength = data.Length;
				using (var stream = request.GetRequestStream())
				{
					stream.Write(data, 0, data.Length);
				}
			}
			else
			{
				request.ContentLength = 0;
			}

			try
			{
				using (var response = request.GetResponse())
				{
					if (!(response is HttpWebResponse))
						throw new InvalidOperationException(
							CXX.E(72174));
				}
			}
			catch (WebException e)
			{
				// A 401 starts a new login; the WebException is rethrown for every web error so
				// the caller reports the push as failed.
				var statusCode = (e.Response as HttpWebResponse)?.StatusCode;
				e.Response?.Dispose();
				if (statusCode == HttpStatusCode.Unauthorized)
				{
					_status = AccessStatus.Authenticating;
					var authThread = new System.Threading.Thread(Authenticate)
					{
						Name = CXX.E(71028),
						IsBackground = true
					};
					authThread.Start();
				}

				throw;
			}
		}
	}
}
