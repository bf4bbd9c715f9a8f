/*
 * On CoreS hardware only, sets the operating system timezone once from the configured timezone
 * index. It maps that entry to an IANA id and writes the id to <CommonRoot>/config/timezone. It
 * then points /etc/localtime at the matching /usr/share/zoneinfo file and requests a restart. An
 * existing timezone file skips all of this, so later starts do not restart again.
 */
using System;
using System.Diagnostics;
using System.IO;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using log4net;
using IPathHelper = Torverex.Contracts.Internal.IPathHelper;

namespace SympholightCore.AppConfiguration {
	public sealed class TimezoneUpdateCheck : ITimezoneUpdateCheck
	{
		private readonly ILog _log = LogManager.GetLogger("Log", "TimezoneUpdateCheck");
		private readonly IPlatformInformation _platformInformation;
		private readonly IDateTimeProvider _dateTimeProvider;
		private readonly IPathHelper _pathHelper;
		private readonly ISympholightConfigurationInternal _configuration;
		private readonly IPlatformFeatures _platformFeatures;

		public TimezoneUpdateCheck(
				IPlatformInformation platformInformation,
				IDateTimeProvider dateTimeProvider,
				IPathHelper pathHelper,
				ISympholightConfigurationInternal configuration,
				IPlatformFeatures platformFeatures)
		{
			_platformInformation = platformInformation;
			_dateTimeProvider = dateTimeProvider;
			_pathHelper = pathHelper;
			_configuration = configuration;
			_platformFeatures = platformFeatures;
		}
		
		public void PerformCheck()
		{
			if (_platformInformation.HardwareBase != SympholightHardwareBase.SymplCoreS)
			{
				_log.Info($"Ignoring TimezoneUpdateCheck. Platform is not a CoreS");
				return;
			}

			var timezoneFilepath = Path.Combine(_pathHelper.CommonRootDirectory, "config", "timezone");
			if (!File.Exists(timezoneFilepath))
			{
				_log.Info($"No timezone file found at {timezoneFilepath}");
				// The configured index picks an entry from the provider's timezone list, which is
				// then looked up in its IANA id map. A missing mapping or a missing zoneinfo file
				// logs a warning and changes nothing.
				var userTz = _dateTimeProvider.Timezones[_configuration.TimezoneIndex];
				if (_dateTimeProvider.IanaIds.TryGetValue(userTz, out var iana))
				{
					var ianaTzFilePath = Path.Combine("/usr/share/zoneinfo", iana);
					if (File.Exists(ianaTzFilePath))
					{
						try
						{
							// The id file is written before the link is made. An exception from
							// any step is logged, no restart is requested, and startup continues.
							File.WriteAllText(timezoneFilepath, iana);
							// The ln process is awaited before the restart is requested.
							using (var lnProcess = Process.Start("/bin/ln", $"-sf \"{ianaTzFilePath}\" /etc/localtime"))
							{
								lnProcess?.WaitForExit();
							}
							_log.Info($"Updated timezone file at {timezoneFilepath}");
							_log.Info($"Restarting");

							_platformFeatures.Restart();
						}
						catch (Exception ex)
						{
							_log.Warn($"Failed to update the timezone. Error:{ex.Message}");
						}
					}
					else
					{
						_log.Warn($"Timezone file could not be found at {ianaTzFilePath}");
						return;
					}
				}
				else
				{
					_log.Warn($"No ianaid found for timezone {userTz}");
					return;
				}

			}
			else
			{
				_log.Info($"Timezone file already exists at {timezoneFilepath}");
			}
		}
	}
}
