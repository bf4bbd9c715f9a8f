/*
 * Serves the backup settings page of the web UI. On a POST it either validates and applies backup
 * settings from the submitted form or runs a backup control action, then renders the page template
 * with any resulting message. Applied settings are written to the configuration, pushed into the
 * backup manager, and then the configuration is saved to file through the path helper. Control
 * actions run through the synchronization target.
 */
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using log4net;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using SympholightCore.Backup;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	internal class BackupSettingsModule : IWebUiModule
	{
		public string Title { get; }

		public string Uri { get; }

		public bool RequiresSharedPostInput => true;

		private readonly ILog _log = LogManager.GetLogger("Log", "Web UI");

		private readonly ISympholightConfigurationInternal _configuration;

		private readonly ISynchronizationTarget _synchronizationTarget;

		private readonly IPathHelper _pathHelper;

		private readonly IBackupManager _backupManager;

		public BackupSettingsModule(ISympholightConfigurationInternal configuration, ISynchronizationTarget synchronizationTarget, IPathHelper pathHelper, IBackupManager backupManager)
		{
			_configuration = configuration;
			_synchronizationTarget = synchronizationTarget;
			_pathHelper = pathHelper;
			_backupManager = backupManager;

			Title = "Backup Settings";
			Uri = "backupSettings";
		}

		public IWebUiModuleResult[] Handle(
			HttpContext context,
			MenuEntry callingMenu,
			string shortUri,
			bool usesAuthentication,
			NameValueCollection postInput)
		{
			// Both stay null on a GET or for an unknown settingsId, so the template shows no
			// message.
			string failureMessage = null;
			string successMessage = null;

			if (context.Request.HttpMethod == HttpMethod.Post)
			{
				if (postInput?["settingsId"] == "backupSettings")
				{
					// The empty string collects validation errors and is turned back into null
					// below if nothing was added, which is what allows the settings to be applied.
					failureMessage = string.Empty;

					var newEnableBackup = postInput["backupEnabled"];
					var newBackupShowFile = postInput["backupShowFile"];
					var newBackupPartnerIp = postInput["backupPartnerIp"];
					var newBackupIsMaster = postInput["backupIsMaster"];

					// These are checkboxes: the presence of the key means checked, whatever its
					// value, and an unchecked box sends no key, so it reads as false.
					var enableBackup = newEnableBackup != null;
					var backupIsMaster = newBackupIsMaster != null;

					// A missing or empty partner IP skips validation and is stored as submitted.
					if(!string.IsNullOrEmpty(newBackupPartnerIp))
					{
						if(!IPAddress.TryParse(newBackupPartnerIp, out IPAddress dummyParsedIpAddress))
						{
							failureMessage += "Unable to parse partner IP Address.";
						}
					}


					failureMessage = failureMessage.Equals(string.Empty) ? null : failureMessage;

					if (failureMessage == null)
					{
						this._configuration.IsBackupEnabled = enableBackup;
						this._configuration.IsBackupMaster = backupIsMaster;
						this._configuration.BackupPartnerAddress = newBackupPartnerIp;
						this._configuration.BackupProjectFilePath = newBackupShowFile;

						// The manager is disabled before its role, partner and show file change,
						// and enabling is set last from the configuration.
						this._backupManager.Enabled = false;
						this._backupManager.IsMaster = this._configuration.IsBackupMaster;
						// The partner address comes from GetBackupPartnerAddress, not from the raw
						// submitted string.
						this._backupManager.PartnerAddress = this._configuration.GetBackupPartnerAddress();
						this._backupManager.ShowFile = this._configuration.BackupProjectFilePath;
						this._backupManager.Enabled = this._configuration.IsBackupEnabled;

						if (SaveConfiguration())
						{
							successMessage = "The settings have been applied.";
						}
						else
						{
							// When saving fails, the settings are still live in the configuration
							// and the manager, and only persistence is lost.
							failureMessage = "The settings have been applied but could not be saved. They will be lost at restart.";
						}

						_log.Info($"Backup settings been changed. Request from IP {context.Request.RemoteEndPoint.Address}.");
					}
				}
				else if (postInput?["settingsId"] == "backupControls")
				{
					// The button is identified by which key is present, and give-control-back wins
					// if both are submitted.
					if(postInput.AllKeys.Contains("buttonBackupGiveControlBack"))
					{
						_synchronizationTarget.ExecuteSynchronized(() =>
						{
							_backupManager.GiveControlBack();
						});
					}
					else if (postInput.AllKeys.Contains("buttonBackupReset"))
					{
						_synchronizationTarget.ExecuteSynchronized(() =>
						{
							_backupManager.Reset();
						});
					}
				}
			}

			var backupSettingsModuleTemplate = new BackupSettingsModuleTemplate(_configuration, _backupManager)
			{
				FailureMessage = failureMessage,
				SuccessMessage = successMessage
			};

			backupSettingsModuleTemplate.PushIndent("\t\t");

			var settingsResult = new WebUiInlineResult(this.Title, backupSettingsModuleTemplate.TransformText(), HttpStatusCode.OK, null);

			return new IWebUiModuleResult[] { settingsResult };
		}

		/// <summary>
		/// Returns true only when SaveToFile returns null, and any non-null error is logged as a
		/// warning.
		/// </summary>
		private bool SaveConfiguration()
		{
			var error = this._configuration.SaveToFile(_pathHelper);

			if (error != null)
			{
				this._log.Warn(error);
			}

			return error == null;
		}
	}
}
