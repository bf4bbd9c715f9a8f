using System;
using System.IO;
using System.Text;
using Torverex.Devices.DataCollection;
using Newtonsoft.Json.Linq;

namespace A
{
   /// <summary>
   /// Implements transfer to files in a local directory.
   /// </summary>
   /// <remarks>
   /// The configuration is written as Json, sensor data and tag detections are appended to a CSV file.
   /// </remarks>
   internal sealed class FileDataTarget : DataTarget
   {
      private readonly string directory;
      private readonly string subfolder;
      private readonly string format;

      /// <summary>
      /// Initializes a new instance of the <see cref="FileDataTarget"/> class.
      /// </summary>
      /// <param name="configuration">The configuration string for this instance.</param>
      public FileDataTarget(string configuration)
         : base(configuration)
      {
         try
         {
            // Assume active configuration
            var j = JObject.Parse(configuration);
            directory = j["DesktopPath"]?.Value<string>();
            subfolder = j["PublishSubfolder"]?.Value<string>();
            format = j["PublishFormat"]?.Value<string>();
         }
         catch (Exception)
         {
            // Go with defaults if there's an issue reading settings...
         }

         if (string.IsNullOrEmpty(directory))
         {
            // On Unix, the user's home directory is used.
            directory = Environment.OSVersion.Platform == PlatformID.Unix ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
         }

         if (string.IsNullOrEmpty(subfolder))
         {
            subfolder = "Output";
         }

         if (string.IsNullOrEmpty(format))
         {
            format = "hybrid";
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
         string jsonConfig = null;

         var csv = new StringBuilder();

         foreach (CollectedData element in data){
            switch (element.DataType)
            {
               case CollectedDataType.Configuration:
               {
                  // Only the last configuration in a batch is written, and each write replaces the
                  // previous file.
                  jsonConfig = element.ToJsonString();
                  break;
               }

               case CollectedDataType.SensorData:
               {
                  var x = (CollectedSensorData)element;

                  // Always UTC
                  csv.Append(x.Timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                  csv.Append(";");
                  // The subfolder value fills the DataType column of the header; it does not name
                  // a folder on disk.
                  csv.Append(subfolder);
                  csv.Append(";");
                  csv.Append(x.SensorType);
                  csv.Append(";");
                  csv.Append(x.SourceDevice);
                  csv.Append(";");
                  csv.Append(format);
                  csv.Append(";");
                  // The invariant culture keeps the decimal point as '.', so it cannot clash with
                  // the ';' separator.
                  csv.Append(x.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                  csv.Append("\r\n");
                  break;
               }

               case CollectedDataType.TrackingTagDetection:
               {
                  var x = (CollectedTagData)element;

                  // Always UTC
                  csv.Append(x.Timestamp.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                  // The tag address shares the SourceDevice column with the detector, so tag rows
                  // keep the six header columns.
                  csv.Append(";");
                  csv.Append(subfolder);
                  csv.Append(";");
                  csv.Append(x.TagType);
                  csv.Append(";");
                  csv.Append(x.DetectorDevice);
                  csv.Append("/");
                  csv.Append(x.TagAddress.Replace(':', '-'));
                  csv.Append(";");
                  csv.Append(format);
                  csv.Append(";");
                  csv.Append(x.DistanceIndicator.ToString(System.Globalization.CultureInfo.InvariantCulture));
                  csv.Append("\r\n");
                  break;
               }
            }
         }

         // Configuration changes
         if (jsonConfig != null)
         {
            try
            {
               // Send to path indicated
               string filename = Path.Combine(directory, "TorverexConfiguration.cfg");

               // File.Create truncates any existing configuration file.
               using (var ws = File.Create(filename))
               {
                  byte[] dat = Encoding.UTF8.GetBytes(jsonConfig);
                  ws.Write(dat, 0, dat.Length);
               }
            }
            catch (Exception)
            {
               return false;
            }
         }

         // Data
         if (csv.Length > 0)
         {
            try
            {
               // The header is written only when the file does not exist yet.
               if (!File.Exists(Path.Combine(directory, "SensorData.csv")))
               {
                  using (var ws = File.OpenWrite(Path.Combine(directory, "SensorData.csv")))
                  {
                     byte[] dat = Encoding.UTF8.GetBytes("Index;DataType;SensorType;SourceDevice;FormatEncoding;Value\r\n");
                     ws.Write(dat, 0, dat.Length);
                  }
               }

               // FileShare.Read lets other processes read the CSV while it is being appended to,
               // but not write to it.
               using (var ws = File.Open(Path.Combine(directory, "SensorData.csv"), FileMode.Append, FileAccess.Write, FileShare.Read))
               {
                  byte[] dat = Encoding.UTF8.GetBytes(csv.ToString());
                  ws.Write(dat, 0, dat.Length);
               }
            }
            catch (Exception)
            {
               // A failure here, after the configuration has been written, still fails the whole
               // batch, so the configuration is written again on retry.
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
         return "File transfer to: " + directory;
      }
   }
}
