using System;
using System.IO;
using System.Net;
using System.Text;
using Torverex.Devices.DataCollection;
using Newtonsoft.Json.Linq;

namespace A
{
   /// <summary>
   /// Implements transfer to a web service using HTTP.
   /// </summary>
   /// <remarks>
   /// The format of the data sent is Json and it is in plain text, so the service need not decode any special formats.
   /// </remarks>
   internal sealed class WebServiceDataTarget : DataTarget
   {
      private readonly string site;
      private readonly string device;
      /// <summary>
      /// This stays false when Site or Device is missing or the JSON is invalid, and then every
      /// push fails, so the data is kept on disk.
      /// </summary>
      private readonly bool isConfigured;

      /// <summary>
      /// Initializes a new instance of the <see cref="WebServiceDataTarget"/>.
      /// </summary>
      /// <param name="configuration">The configuration string for this instance.</param>
      public WebServiceDataTarget(string configuration)
         : base(configuration)
      {
         try
         {
            // Assume active configuration
            var j = JObject.Parse(configuration);
            site = j["Site"].Value<string>();
            device = j["Device"].Value<string>();
            isConfigured = true;
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Pushes the supplied data to the target.
      /// </summary>
      /// <param name="data">The data to push to the target.</param>
      /// <returns><c>true</c> if the data transfer was successful, <c>false</c> otherwise.</returns>
      // ReSharper disable once TooLongMethod
      public override bool PushData(System.Collections.Generic.IReadOnlyCollection<CollectedData> data)
      {
         // Don't try, if not configured correctly
         if (!isConfigured)
         {
            return false;
         }

         string jsonConfig = null;
         JArray sensorData = new JArray();

         foreach (CollectedData element in data){
            switch (element.DataType)
            {
               case CollectedDataType.Configuration:
               {
                  // Only the last configuration item in a batch is sent.
                  jsonConfig = element.ToJsonString();
                  break;
               }

               case CollectedDataType.SensorData:
               {
                  // The cast assumes that each item's DataType matches its concrete class.
                  var x = (CollectedSensorData)element;

                  sensorData.Add(new JObject
                                 {
                                    {"timestamp", x.Timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)},
                                    {"Device", device},
                                    {"readerDevice", x.SourceDevice.ToString()},
                                    {"sensorType", x.SensorType.ToString()},
                                    {"sensorIndex", x.SensorIndex},
                                    {"sensorValue", x.Value}
                                 });
                  break;
               }

               case CollectedDataType.TrackingTagDetection:
               {
                  var x = (CollectedTagData)element;

                  sensorData.Add(new JObject
                                 {
                                    {"timestamp", x.Timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)},
                                    {"Device", device},
                                    {"readerDevice", x.DetectorDevice.ToString()},
                                    {"sensorType", x.TagType},
                                    {"tagAddress", x.TagAddress.Replace(':', '-')},
                                    {"sensorValue", x.DistanceIndicator}
                                 });
                  break;
               }
            }
         }

         // Send the configuration string data
         if (jsonConfig != null)
         {
            try
            {
               // The URI is relative and has no scheme, so the outcome depends on how
               // WebRequest.Create treats such a string.
               SendRequest("TNAWebService/api/" + site + "/devconfig", "POST", jsonConfig);
            }
            catch (Exception)
            {
               // If the configuration cannot be sent, the sensor data is not attempted, and the
               // whole batch counts as failed.
               return false;
            }
         }

         // Transfer data
         if (sensorData.Count > 0)
         {
            try
            {
               // Trim only takes braces off the ends of the string; a JSON array begins and ends
               // with brackets, so it passes through unchanged.
               SendRequest("TNAWebService/api/" + site + "/rawData", "POST", sensorData.ToString(Newtonsoft.Json.Formatting.None).Trim(new[] { '{', '}' }));
            }
            catch (Exception)
            {
               // If the configuration was sent but the data failed, the whole batch, configuration
               // included, is saved and sent again on the next retry.
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Gets a string presenting the connection status.
      /// </summary>
      /// <returns>A string.</returns>
      public override string GetConnectionStatus()
      {
         return isConfigured ? "Torverex ord: " + site : "Not configured for Torverex.";
      }

      /// <summary>
      /// Makes a synchronous request to an HTTP server. 
      /// </summary>
      /// <param name="uri">The URI to target.</param>
      /// <param name="method">The HTTP method to use. Default is 'POST'.</param>
      /// <param name="data">The data to send.</param>
      // ReSharper disable once TooLongMethod
      private static void SendRequest(string uri, string method = "POST", string data = null)
      {
         // Append the data as query for GET requests
         if (method == "GET" && !string.IsNullOrWhiteSpace(data))
         {
            uri = uri + "?" + data;
         }

         // The as-cast gives null for a URI scheme that does not create an HttpWebRequest; that
         // case is turned into a WebException.
         var httpRequest = WebRequest.Create(uri) as HttpWebRequest;
         if (httpRequest == null)
         {
            throw new WebException("Client is unable to create an HTTP request.");
         }

         // Set the HTTP method
         httpRequest.Method = method;

         // Disable the "Expect: 100-Continue" thing
         httpRequest.Expect = null;

         // Timeout of 15 seconds
         httpRequest.Timeout = 15 * 1000;

         // Check if this request contains data
         if (!string.IsNullOrWhiteSpace(data))
         {
            // Set correct encoding
            httpRequest.ContentType = "application/json;charset=utf-8";
            
            // This value is named 'Content-Length' as a header value for the HTTP request.
            var byteData = Encoding.UTF8.GetBytes(data);
            // ContentLength counts the UTF-8 bytes, not the characters, so non-ASCII text is sized
            // correctly.
            httpRequest.ContentLength = byteData.Length;

            // Write the data to the request stream
            using (var stream = httpRequest.GetRequestStream())
            {
               stream.Write(byteData, 0, byteData.Length);
            }
         }
         else
         {
            // No data to transfer
            httpRequest.ContentLength = 0;
         }

         // Accept response from server, this method will throw WebException if that takes to long time
         var httpResponse = httpRequest.GetResponse() as HttpWebResponse;
         if (httpResponse == null)
         {
            throw new InvalidOperationException("Invalid HTTP response object.");
         }

         // Assign a stream to the HTTP response stream
         // ReSharper disable once AssignNullToNotNullAttribute
         using (var stream = httpResponse.GetResponseStream())
         {
            if (stream == null)
            {
               throw new WebException("Invalid response stream object.");
            }

            // Assign a reader to the HTTP response stream
            using (var reader = new StreamReader(stream))
            {
               // The body is read and thrown away, which lets the connection be released. The
               // response object itself is never disposed.
               reader.ReadToEnd();
               return;
            }
         }
      }
   }
}
