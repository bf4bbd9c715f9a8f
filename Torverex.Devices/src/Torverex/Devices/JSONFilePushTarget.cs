/*
 * Writes collected data as files in a local directory. The constructor reads the directory, device
 * id and MAC address from the JSON properties and falls back to defaults for any that are missing
 * or unreadable. PushData sorts the items: the configuration is serialized to its own file, while
 * sensor and tag-detection records become text lines appended to a second file. That second file
 * gets a header when it is first created. The configuration is written before the records, and any
 * exception during writing makes the push return false.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Torverex.Devices.DataCollection;
using Newtonsoft.Json.Linq;
using CollectedData = Torverex.Devices.DataCollection.CollectedData;
using CollectedDataType = Torverex.Devices.DataCollection.CollectedDataType;

namespace Torverex.Devices
{
	internal sealed class JSONFilePushTarget : DataTarget
	{
		private readonly string _directory;
		private readonly string _deviceId;
		private readonly string _macAddress;

		public JSONFilePushTarget(string propData)
			: base(propData)
		{
			// Any parse error, including input that is not JSON, is swallowed; the fields stay
			// null and the defaults below apply.
			try
			{
				var jobject = JObject.Parse(propData);
				_directory = jobject[CXX.E(72910)]?.Value<string>();
				_deviceId = jobject[CXX.E(71095)]?.Value<string>();
				_macAddress = jobject[CXX.E(71071)]?.Value<string>();
			}
			catch (System.Exception)
			{
				// ignore
			}

			if (string.IsNullOrEmpty(_directory))
			{
				// Unix gets a fixed path; other platforms use the current user's desktop
				// directory.
				_directory = System.Environment.OSVersion.Platform == System.PlatformID.Unix
					? CXX.E(72941)
					: System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
			}

			if (string.IsNullOrEmpty(_deviceId))
				_deviceId = CXX.E(72960);
			if (string.IsNullOrEmpty(_macAddress))
				_macAddress = CXX.E(73033);
		}

		/// <summary>
		/// Returns true when nothing needs writing, for example with empty data or only other data
		/// types.
		/// </summary>
		public override bool PushData(IReadOnlyCollection<CollectedData> data)
		{
			string configMsg = null;
			var sensorMsgs = new List<byte[]>();
			foreach (var cObject in data)
			{
				switch (cObject.DataType)
				{
					case CollectedDataType.Configuration:
						// If several configuration items arrive, only the last one is kept and
						// written.
						configMsg = cObject.ToJsonString();
						break;
					case CollectedDataType.SensorData:
						// The cast relies on every SensorData item being a BEX instance.
						var sdObject = (BEX) cObject;
						// Timestamps are converted to UTC and formatted with invariant culture, so
						// the line text does not depend on the machine's locale.
						sensorMsgs.Add(Encoding.UTF8                            
						                       .GetBytes(sdObject.Timestamp
						                                         .ToUniversalTime()
						                                         .ToString(CXX.E(71138), DateTimeFormatInfo.InvariantInfo) + CXX.E(72578) + _deviceId
						                                 + CXX.E(72578) + sdObject.SensorType + CXX.E(72581) +
						                                 sdObject.SourceDevice + CXX.E(72581) + _macAddress + CXX.E(72581)
						                                 + sdObject.Value.ToString(CXX.E(72586),
						                                           CultureInfo.InvariantCulture) + CXX.E(42830)));
						break;
					case CollectedDataType.TrackingTagDetection:
						var ttdObject = (EMX) cObject;
						sensorMsgs.Add(Encoding.UTF8
						                       .GetBytes(ttdObject.Timestamp
						                                          .ToUniversalTime()
						                                          .ToString(CXX.E(71138), DateTimeFormatInfo.InvariantInfo) + CXX.E(72578)
						                                 + _deviceId + CXX.E(72578) + ttdObject.TagType + CXX.E(72581)
						                                 + ttdObject.DetectorDevice + CXX.E(72578) +
						                                 ttdObject.TagAddress.Replace(':', '-') + CXX.E(72578) + _macAddress
						                                 + CXX.E(72581) +
						                                 ttdObject.DistanceIndicator.ToString(CXX.E(72586), CultureInfo.InvariantCulture) +
						                                 CXX.E(42830)));
						break;
				}
			}

			if (configMsg != null)
			{
				try
				{
					// File.Create truncates an existing file, so it holds only the latest
					// configuration.
					using (var stream = File.Create(System.IO.Path.Combine(_directory, CXX.E(72625))))
					{
						// Write the stream for each command.
						var rawConfigMsg = Encoding.UTF8.GetBytes(configMsg);
						stream.Write(rawConfigMsg, 0, rawConfigMsg.Length);
					}
				}
				catch (System.Exception)
				{
					// Returning here skips the record lines, so they are not saved by this call.
					return false;
				}
			}

			if (sensorMsgs.Count > 0)
			{
				try
				{
					// The header is written only when the file is new, so later appends follow a
					// single header.
					if (!File.Exists(System.IO.Path.Combine(_directory, CXX.E(72660))))
					{
						using (var stream = File.OpenWrite(System.IO.Path.Combine(_directory, CXX.E(72660))))
						{
							// Write the stream for each command.
							var rawConfigMsg = Encoding.UTF8.GetBytes(CXX.E(72689));
							stream.Write(rawConfigMsg, 0, rawConfigMsg.Length);
						}
					}

					// FileShare.Read lets other readers open the file while lines are appended.
					using (var stream = File.Open(System.IO.Path.Combine(_directory, CXX.E(72660)), FileMode.Append, FileAccess.Write, FileShare.Read))
					{
						foreach (var sensorMsg in sensorMsgs)
						{
							// Write the stream for each command.
							stream.Write(sensorMsg, 0, sensorMsg.Length);
						}
					}
					
				}
				catch (System.Exception)
				{
					return false;
				}
			}
			
			// Data was correctly pushed
			return true;
		}
		
		public override string GetConnectionStatus()
		{
			// Reports the directory chosen in the constructor, including any fallback.
			return CXX.E(72849) + _directory;
		}
	}
}
