/*
 * Reads one Linux thermal zone file and reports it as the LED board temperature; on non-Unix
 * platforms it offers no locations. ReadTemperature ignores its location argument and returns NaN
 * when the file is missing or any step fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Torverex.Contracts.Internal.Controllers.Temperature;

namespace SympholightCore.Controllers.Temperature
{
	internal sealed class LinuxSysfsTemperatureReader : ITemperatureReader
	{
		public IList<TemperatureSensorLocation> GetAvailableSensorLocations()
		{
			if (Environment.OSVersion.Platform != PlatformID.Unix)
			{
				return new TemperatureSensorLocation[0];
			}

			return new TemperatureSensorLocation[] { TemperatureSensorLocation.LedBoard };
		}

		public double ReadTemperature(TemperatureSensorLocation location)
		{
			try
			{
                // This file contains a signed integer in thousandths of a degree Celsius.
                FileInfo file = new FileInfo("/sys/class/thermal/thermal_zone0/temp");
                if (file.Exists)
                {
                    using (var fileStream = new StreamReader(file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        string fileText = fileStream.ReadToEnd();
                        // The default integer parse allows surrounding whitespace, so a trailing
                        // newline does not throw. Example: text "45500" gives 45500 / 1000.0 =
                        // 45.5.
                        return (int.Parse(fileText, System.Globalization.CultureInfo.InvariantCulture) / 1000.0d);
                    }
                }

                return double.NaN;
			}
			catch (Exception)
			{
				// Any failure, including a bad format or a denied open, becomes NaN, the same
				// value used for no reading.
				return double.NaN;
			}
		}
	}
}
