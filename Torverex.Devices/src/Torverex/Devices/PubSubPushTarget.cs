using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Torverex.Devices.DataCollection;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices
{
	/// <summary>
	///     <see cref="Interfaces.IDataCollector" /> <see cref="DataTargetType.PubSub" /> implementation.
	/// </summary>
	/// <inheritdoc />
	/// <seealso cref="Interfaces.IDataCollector" />
	/// <seealso cref="DataCollection.DataTarget" />
	internal sealed class PubSubPushTarget : DataTarget
	{
		private readonly string _url;
		private readonly bool _configured;
		private readonly string _buildingId;

		/// <summary>
		///     Initializes a new instance of the <see cref="PubSubPushTarget" /> class.
		/// </summary>
		/// <param name="propData">JSON string representing Data Collection target properties.</param>
		public PubSubPushTarget(string propData)
			: base(propData)
		{
			try
			{
				var jobject = JObject.Parse(propData);
				_url = jobject[CXX.E(72393)].Value<string>();
				_buildingId = jobject[CXX.E(73191)].Value<string>();
				// _configured becomes true only after both required properties are read; a missing
				// key throws first and leaves it false.
				_configured = true;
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
			// An unconfigured target refuses every push instead of building requests to a null
			// URL.
			if (!_configured)
			{
				return false;
			}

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
						// type throws InvalidCastException and escapes PushData.
						var sdObject = (BEX) cObject;
						sensorMsgs.Add(new JObject
						{
							[CXX.E(71129)] = sdObject.Timestamp
							                         .ToUniversalTime()
							                         .ToString(CXX.E(71138), System.Globalization
							                                                       .DateTimeFormatInfo.InvariantInfo),
							[CXX.E(73191)] = _buildingId,
							[CXX.E(9362)] = sdObject.SourceDevice.ToString(),
							[CXX.E(70641)] = sdObject.SensorType.ToString(),
							[CXX.E(70662)] = sdObject.SensorIndex,
							[CXX.E(30874)] = sdObject.Value
						});
						break;
					case CollectedDataType.TrackingTagDetection:
						var ttdObject = (EMX) cObject;
						sensorMsgs.Add(new JObject
						{
							[CXX.E(71129)] = ttdObject.Timestamp
							                          .ToUniversalTime()
							                          .ToString(CXX.E(71138), System.Globalization
							                                                        .DateTimeFormatInfo.InvariantInfo),
							[CXX.E(73191)] = _buildingId,
							[CXX.E(9362)] = ttdObject.DetectorDevice.ToString(),
							[CXX.E(70641)] = ttdObject.TagType,
							[CXX.E(70729)] = ttdObject.TagAddress.Replace(':', '-'),
							[CXX.E(30874)] = ttdObject.DistanceIndicator
						});
						break;
				}
			}

			if (configMsg != null)
			{
				try
				{
					// The configuration goes before the readings; if it fails, no readings are
					// sent in this call.
					SendRequest(CXX.E(73212) + _url +
					  CXX.E(73227), CXX.E(71345), configMsg);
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
					SendRequest(
						CXX.E(73212) + _url + CXX.E(71314), CXX.E(71345),
						sensorMsgs.ToString(Newtonsoft.Json.Formatting.None)
						          .Trim('{', '}'));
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
		/// <inheritdoc />
		public override string GetConnectionStatus()
		{
			if (_configured)
			{
				return CXX.E(73250) + _url;
			}
			else
			{
				return CXX.E(73295);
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
		private static void SendRequest(
			string url, string method = "POST", string POSTdata = null)
		{
			if (method == CXX.E(71753) && !string.IsNullOrWhiteSpace(POSTdata))
				url += CXX.E(72045) + POSTdata;
			var request =
				WebRequest.Create(url) as HttpWebRequest ??
				throw new WebException(CXX.E(72048));

			request.Method = method;
			request.Expect = null;
			request.Timeout = 15000;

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


			// Any non-success status makes GetResponse throw a WebException, which PushData turns
			// into false.
			if (!(request.GetResponse() is HttpWebResponse response))
				throw new InvalidOperationException(
					CXX.E(72174));

			using (var stream = response.GetResponseStream())
			{
				if (stream is null)
					throw new WebException(CXX.E(72247));

				using (var reader = new StreamReader(stream))
				{
					// The body is read and discarded; only completing the request without error
					// matters.
					reader.ReadToEnd();
				}
			}
		}
	}
}
