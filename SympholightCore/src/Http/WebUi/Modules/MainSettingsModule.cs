/*
 * Serves the main settings page, which both edits core configuration values and receives an
 * uploaded data collection configuration. A POST to a fileHandler sub-path stores the uploaded
 * bytes as UTF-8 text in DataCollectionConfiguration. Other POSTs that are not multipartFormData
 * results are dispatched by settingsId to either the main settings form or the data collection
 * actions. Changes to the configuration are followed by SaveConfiguration, which writes the whole
 * configuration to CoreSettings.xml, and the page is always rendered from the current
 * configuration values, so it reflects anything just applied.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Arrangement;
using Torverex.Devices.DataCollection;
using log4net;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides settings for the Core.
	/// </summary>
	internal sealed class MainSettingsModule : IWebUiModule
	{
		private readonly ILog _log = LogManager.GetLogger("Log", "Web UI");
		private readonly ISympholightConfigurationInternal _configuration;
		private readonly IPathHelper _pathHelper;
		private readonly IEngineCoreInternal _engineCore;
		private readonly IDataCollector _dataCollector;
		private readonly LayoutModel _layoutModel;

		public MainSettingsModule(ISympholightConfigurationInternal configuration, IPathHelper pathHelper, IEngineCoreInternal engineCore,
			IDataCollector dataCollector, LayoutModel layoutModel)
		{
			_configuration = configuration;
			_pathHelper = pathHelper;
			_engineCore = engineCore;
			_dataCollector = dataCollector;
			_layoutModel = layoutModel;

			Title = "Main Settings";
			Uri = "mainSettings";
		}

		public string Title { get; }

		public string Uri { get; }

		public bool RequiresSharedPostInput => true;

		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri,
			bool usesAuthentication, NameValueCollection postInput)
		{
			string errorMessage = null;
			string message = null;
			bool isFileUploadPrepareRequest = shortUri.EndsWith("fileHandler", true,
				CultureInfo.InvariantCulture);

			bool isFileUploadResultRequest = shortUri.EndsWith("multipartFormData", true,
				CultureInfo.InvariantCulture);

			if (context.Request.HttpMethod == HttpMethod.Post && isFileUploadPrepareRequest &&
				!isFileUploadResultRequest)
			{
				byte[] xmlContent = null;

				try
				{
					using (var memoryStream = new MemoryStream())
					{
						if (!context.ReceiveFile(memoryStream, 128 * 1024, out string _))
						{
							errorMessage = "Unable to receive the file.";
						}
						else
						{
							// Get the data before content handler is disposed...
							xmlContent = memoryStream.ToArray();
						}
					}
				}
				catch (Exception ex)
				{
					errorMessage = "Unable to receive the file: " + ex.Message;
				}

				if (errorMessage == null)
				{
					// Only reached when the receive succeeded, so xmlContent is set; the bytes are
					// decoded as UTF-8 and stored as the new configuration text.
					_configuration.DataCollectionConfiguration = Encoding.UTF8.GetString(xmlContent);

					// The new value stays in memory even if saving fails, hence the separate
					// message.
					if (SaveConfiguration())
					{
						message = "The ticket has been received.";
					}
					else
					{
						errorMessage = "The ticket has been received but could not be saved. It will be lost at restart.";
					}
				}
			}
			else if (context.Request.HttpMethod == HttpMethod.Post && !isFileUploadResultRequest)
			{
				// Post request with main settings

				if (postInput["settingsId"] == "mainSettings")
				{
					string deviceName				= postInput["deviceName"] ?? string.Empty;
					string engineFps				= postInput["engineFps"];
					string autoRestoreShow			= postInput["autoRestoreShow"];
					string autoSaveInterval			= postInput["autoSaveInterval"];
					string automaticNodeReplacement = postInput["automaticNodeReplacementMode"];
					string maximumLogFileAge		= postInput["maximumLogFileAge"];
					string logDebugToFile			= postInput["logDebugToFile"];
					string ebusDebugging			= postInput["isEbusLoggingEnabled"];

					int fps;
					// FPS must parse and lie in 1..60; each later check runs only while no error
					// is set, so the first failing field decides the message.
					if (!int.TryParse(engineFps, out fps) || fps < 1 || fps > 60)
					{
						errorMessage = "Unable to read engine FPS value or the value is out of range.";
					}

					int logFileRetentionTimeDays = 90; // default value

					if (errorMessage == null)
					{
						// TryParse overwrites the default of 90, so an unparsable value becomes
						// zero and is rejected; the default never reaches the configuration.
						if (!int.TryParse(maximumLogFileAge, out logFileRetentionTimeDays) ||
							logFileRetentionTimeDays < 1)
						{
							errorMessage = "Unable to read log file age value or the value is out of range.";
						}
					}

					int intAutoSaveInterval = 0;

					if (errorMessage == null)
					{
						// Zero is accepted for the auto-save interval; only negative or unparsable
						// values are rejected.
						if (!int.TryParse(autoSaveInterval, out intAutoSaveInterval) ||
							intAutoSaveInterval < 0)
						{
							errorMessage = "Unable to read auto save interval value or the value is out of range.";
						}
					}

					// Nothing is applied unless every field validated, so one bad value leaves the
					// whole configuration unchanged.
					if (errorMessage == null)
					{
						_configuration.Name = deviceName;

						// Checkbox fields are posted only when ticked, so presence alone sets each
						// flag to true.
						_configuration.IsAutoRestoreProjectEnabled = (autoRestoreShow != null);

						_configuration.AutoSaveInterval = intAutoSaveInterval;

						_configuration.IsAutomaticNodeReplacementEnabled = (automaticNodeReplacement != null);
						
						_configuration.MaximumLogFileAge = logFileRetentionTimeDays;

						_configuration.LogDebugToFile = (logDebugToFile != null);
						_configuration.IsEbusDebuggingEnabled = (ebusDebugging != null);

						if (fps <= 0)
						{
							fps = 30;
						}
						else if (fps > 60)
						{
							fps = 60;
						}

						_configuration.EngineFps = (byte) fps;
						// Integer division of 1000000 by the frame rate, e.g. 30 FPS gives 33333
						// and 60 FPS gives 16666.
						_engineCore.UpdateInterval = 1000000L / fps;

						if (SaveConfiguration())
						{
							message = "The settings have been applied.";
						}
						else
						{
							errorMessage =
								"The settings have been applied but could not be saved. They will be lost at restart.";
						}

						// Logged whether or not saving succeeded, together with the caller's
						// remote address.
						_log.Info(string.Format("Main settings been changed. Request from IP {0}.",
							context.Request.RemoteEndPoint.Address));
					}
				}

				// Checked independently of the main settings branch; each action value is compared
				// separately.
				if (postInput["settingsId"] == "dataCollectionConfig")
				{
					if (postInput["action"] == "disableDataCollection")
					{
						_configuration.DataCollectionConfiguration = null;

						if (SaveConfiguration())
						{
							message = "Data Collection has been disabled.";
						}
						else
						{
							errorMessage =
								"Data Collection has been disabled, but this could not be saved. It will be lost at restart.";
						}
					}

					if (postInput["action"] == "updateTopology")
					{
						// Pushes the current layouts to the data collector at once; this action
						// saves nothing.
						_dataCollector.PushConfiguration(_layoutModel.Layouts);
						message = "Topology update has been triggered.";
					}
				}
			}

			var module = new MainSettingsModuleTemplate(_configuration.Name, _configuration.EngineFps.ToString(),
				_configuration.IsAutoRestoreProjectEnabled,
				_configuration.AutoSaveInterval,
				_configuration.IsAutomaticNodeReplacementEnabled,
				_configuration.MaximumLogFileAge.ToString(), _configuration.LogDebugToFile,
				_configuration.IsEbusDebuggingEnabled, errorMessage, message);

			module.PushIndent("\t\t");

			var result = new WebUiInlineResult(Title, module.TransformText(), HttpStatusCode.OK);

			return new IWebUiModuleResult[] { result };
		}

		/// <summary>
		/// Overwrites CoreSettings.xml under the local data path (FileMode.Create truncates an
		/// existing file) while still letting other readers open it; any exception is logged as a
		/// warning and turned into false so callers can report that the change was not saved.
		/// </summary>
		private bool SaveConfiguration()
		{
			try
			{
				var fi = new FileInfo(_pathHelper.GetPath(RootPathKind.LocalData,
					VersionedPath.Included, "CoreSettings.xml"));

				using (FileStream fileStream = fi.Open(FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					_configuration.SaveToXml(fileStream);
					return true;
				}
			}
			catch (Exception)
			{
				_log.Warn("Unable to save the Core configuration. Setting changes since startup will be lost.");
			}

			return false;
		}
	}
}
