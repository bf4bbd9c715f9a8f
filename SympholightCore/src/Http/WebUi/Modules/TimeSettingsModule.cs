/*
 * Serves the date and time settings page. On a POST, the settingsId field selects one of three
 * actions: changing the time-zone index (and, on Unix, the system zone link), setting the clock
 * from six numeric fields, or storing and optionally synchronizing with an NTP server. Each branch
 * reports through one error or success message. Configuration changes are applied in memory first
 * and then written out by SaveConfiguration, which replaces the whole CoreSettings.xml file. The
 * form is rendered after any handling, so it shows the updated values.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using Torverex.Contracts.Internal;
using log4net;
using SympholightCore.AppConfiguration;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	internal sealed class TimeSettingsModule : IWebUiModule
	{
		private readonly ISympholightConfigurationInternal _configuration;
		private readonly IPathHelper _pathHelper;
		private readonly IPlatformFeatures _platformFeatures;
		private readonly DateTimeProvider _dateTimeProvider;
        private readonly ILog _log = LogManager.GetLogger("Log", "Web UI");

		public TimeSettingsModule(ISympholightConfigurationInternal configuration, IPathHelper pathHelper, IPlatformFeatures platformFeatures, DateTimeProvider dateTimeProvider)
		{
			_configuration = configuration;
			_pathHelper = pathHelper;
			_platformFeatures = platformFeatures;
			_dateTimeProvider = dateTimeProvider;

			Title = "Date and Time Settings";
			Uri = "timeSettings";
		}

		public string Title { get; }
		public string Uri { get; }
		/// <summary>
		/// Returns true, where the status module returns false.
		/// </summary>
		public bool RequiresSharedPostInput { get { return true; } }

		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
		{
			string errorMessage = null, successMessage = null;
			// A GET, a null postInput or an unknown settingsId matches no case, and the form is
			// simply rendered.
			if (context.Request.HttpMethod == HttpMethod.Post)
			{
				switch (postInput?["settingsId"])
				{
					case "timeZoneSettings":
						// The accepted range is -1 up to Timezones.Count - 1; with 10 zones, 9 is
						// accepted and 10 is rejected. -1 is stored, but the OS update below is
						// skipped.
						if (int.TryParse(postInput["timeZone"], out var timeZoneIndex) &&
							timeZoneIndex >= -1 && timeZoneIndex < _dateTimeProvider.Timezones.Count)
						{
							_configuration.TimezoneIndex = timeZoneIndex;
							// A failed save does not undo the in-memory change.
							if (SaveConfiguration())
								successMessage = "The time zone has been changed. Please restart the device for the changes to become effective.";
							else
								errorMessage = "The settings have been applied but could not be saved. They will be lost at restart.";

							// Try to update timezone in the OS.
							if (timeZoneIndex >= 0 && Environment.OSVersion.Platform == PlatformID.Unix)
							{
								var newTimezone = _dateTimeProvider.Timezones[timeZoneIndex];
								if (_dateTimeProvider.IanaIds.TryGetValue(newTimezone, out var ianaId))
								{
									if (File.Exists(Path.Combine("/usr/share/zoneinfo", ianaId)))
									{
										try
										{
											File.WriteAllText(Path.Combine(_pathHelper.CommonRootDirectory, "config", "timezone"), ianaId);
											Process.Start("/bin/ln", "-sf " + Path.Combine("/usr/share/zoneinfo", ianaId) + " /etc/localtime");
										}
										catch (Exception e)
										{
											errorMessage = "Failed to update the timezone. Error:" + e.Message;
										}
									}
									else
									{
										_log.Warn("Timezone file could not be found at " + Path.Combine("/usr/share/zoneinfo", ianaId));
									}
								}
								else
								{
									_log.Warn($"No ianaid found for timezone {newTimezone}");
								}
							}

							_log.Info($"Time zone has been changed to {_dateTimeProvider.GetTimeZoneInfo(_configuration.TimezoneIndex).DisplayName}. Request from IP {context.Request.RemoteEndPoint.Address}.");
						}
						else
						{
							errorMessage = "An unknown time zone has been selected.";
						}
						break;

					case "dateTimeSettings":
						// All six fields must parse as integers.
						if (int.TryParse(postInput["dateTimeDay"], out var day) &&
							int.TryParse(postInput["dateTimeMonth"], out var month) &&
							int.TryParse(postInput["dateTimeYear"], out var year) &&
							int.TryParse(postInput["dateTimeHour"], out var hour) &&
							int.TryParse(postInput["dateTimeMinute"], out var minute) &&
							int.TryParse(postInput["dateTimeSecond"], out var second))
						{
							if (_platformFeatures.CanSetDateTime)
							{
								try
								{
									// The constructor throws for out-of-range parts such as month
									// 13 or February 31; the catch turns that, or a failure from
									// SetDateTime, into an error message.
									var newDateTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Unspecified);
									_platformFeatures.SetDateTime(newDateTime);
									successMessage = "The date and time have been changed.";
									_log.Info($"Date and time have been changed to {newDateTime:G}. Request from IP {context.Request.RemoteEndPoint.Address}.");
								}
								catch (Exception e)
								{
									errorMessage = "The date and time values are invalid: " + e.Message;
								}
							}
							else
							{
								errorMessage = "Date and time cannot be set on this system.";
							}
						}
						else
						{
							errorMessage = "Unable to parse the date and time values.";
						}
						break;

					case "ntpServer":
						// An empty value is allowed and stores an empty server. Non-empty values
						// must be a DNS name or an IPv4 address, so IPv6 literals are rejected.
						var ntpServer = postInput["ntpServer"] ?? string.Empty;
						if (!string.IsNullOrEmpty(ntpServer))
						{
							var hostNameType = System.Uri.CheckHostName(ntpServer);
							if (hostNameType != UriHostNameType.Dns && hostNameType != UriHostNameType.IPv4)
								errorMessage = "The given NTP Server name is not a valid host name or IP address.";
						}

						if (errorMessage == null)
						{
							// Saving and applying happen only when the value changes; the save
							// result is ignored, and the success message is set either way.
							if (_configuration.NtpServer != ntpServer)
							{
								_configuration.NtpServer = ntpServer;
								SaveConfiguration();
								_platformFeatures.SetNtpServer(ntpServer);
							}
							successMessage = "The NTP Server has been set.";
						}

						// Synchronization runs only when the submit action is "synchronize" and
						// validation passed; a result from it replaces the message set above.
						if (errorMessage == null && postInput["action"] == "synchronize")
						{
							if (_platformFeatures.SynchronizeTimeWithNtpServer())
							{
								_log.Info("Date and time have successfully been synchronized with " + ntpServer + ".");
								successMessage = "Date and time have successfully been synchronized with " + ntpServer + ".";
							}
							else
							{
								_log.Warn("Failed to synchronize date and time with with " + ntpServer + ".");
								errorMessage = "NTP date and time synchronization has failed.";
							}
						}
						break;
				}
			}

			var timeSettingsModuleTemplate = new TimeSettingsModuleTemplate(
				_dateTimeProvider,
				_configuration.TimezoneIndex,
				_platformFeatures.CanSetDateTime,
				_configuration.NtpServer,
				errorMessage,
				successMessage);

			timeSettingsModuleTemplate.PushIndent("\t\t");

			var timeSettingsModuleResult = new WebUiInlineResult(Title, timeSettingsModuleTemplate.TransformText(), System.Net.HttpStatusCode.OK);

			return new IWebUiModuleResult[] {timeSettingsModuleResult};
		}

		/// <summary>
		/// FileMode.Create creates or truncates the file, and the using declaration disposes the
		/// stream when the method returns. Any exception, from path lookup to serialization, is
		/// logged as a warning and returns false.
		/// </summary>
		private bool SaveConfiguration()
		{
			try
			{
				using var fileStream = new FileInfo(_pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, "CoreSettings.xml")).Open(FileMode.Create, FileAccess.Write, FileShare.Read);
				_configuration.SaveToXml(fileStream);
				return true;
			}
			catch (Exception)
			{
				_log.Warn("Unable to save the Core configuration. Setting changes since startup will be lost.");
				return false;
			}
		}
	}
}
