using Torverex.Contracts.Internal;
using log4net;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;


namespace SympholightCore.Http.WebUi.Modules
{
	/// <inheritdoc />
	/// <summary>
	/// Provides functionality added by the module 'Server Settings'.
	/// </summary>
	/// <seealso cref="IWebUiModule" />
	internal sealed class ServerSettingsModule : IWebUiModule
	{
		private readonly ISympholightConfigurationInternal _configuration;
		private readonly IPathHelper _pathHelper;
		private readonly IUserAuthorization _userAuthorization;

		private readonly ILog _log = LogManager.GetLogger("Log", "Web UI");

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerSettingsModule"/> class.
		/// </summary>
		/// <param name="configuration">The configuration.</param>
		/// <param name="pathHelper">The path helper.</param>
		/// <param name="userAuthorization">The user authorization object.</param>
		public ServerSettingsModule(ISympholightConfigurationInternal configuration, IPathHelper pathHelper, IUserAuthorization userAuthorization)
		{
			_configuration = configuration;
			_pathHelper = pathHelper;
			_userAuthorization = userAuthorization;

			Title = "Web Server Settings";
			Uri = "serverSettings";
		}

		/// <summary>
		/// Gets a well-readable title of the module.
		/// </summary>
		/// <value>The title of the module.</value>
		/// <remarks>This will be used for the module menu and as headline of the module web page.</remarks>
		public string Title { get; }

		/// <summary>
		/// Gets the shortened URI of the module that allows for distinct identification of modules.
		/// </summary>
		/// <value>The URI of the module.</value>
		/// <remarks>This will be appended to the request URI path of the module menu and others.</remarks>
		public string Uri { get; }

		/// <summary>
		/// Indicates whether the module wants to read the post input or not.
		/// </summary>
		public bool RequiresSharedPostInput => true;

		/// <summary>
		/// Called by the administrative Web user interface when the URL that is related to
		/// this module is requested.
		/// </summary>
		/// <param name="context">The current HTTP context.</param>
		/// <param name="callingMenu">The menu that has linked to the page.</param>
		/// <param name="shortUri">The remaining URI after the first menu URI.</param>
		/// <param name="usesAuthentication">if set to <c>true</c> the Web interface uses authentication.</param>
		/// <param name="postInput">Data that has been read from the post input stream or null.</param>
		/// <returns>
		/// The result of the request or null if the URI has not been handled.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// Thrown if the context is in invalid state (e.g. mixed GET and post output).
		/// </exception>
		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
		{
			// Each message slot holds at most one text; a later check overwrites an earlier error,
			// so only the last failing check is shown to the user.
			var errorMessage = default(string);
			var infoMessage = default(string);
			var successMessage = default(string);
			var finalizeAction = default(Action);

			// This hint is shown on every request, GET or POST, whenever authentication is off.
			if (!usesAuthentication)
			{
				infoMessage = "You need to set a password to get access to all Web UI features, including project upload.";
			}

			if (context.Request.HttpMethod == HttpMethod.Post)
			{
				// Only a form posted with settingsId "serverSettings" is processed; any other
				// POST, or a null postInput, just renders the page.
				if (postInput?["settingsId"] == "serverSettings")
				{
					var webServerPort = postInput["webServerPort"];
					var configUser = postInput["configUser"];
					var configPassword = postInput["configPassword"];
					var configPasswordConfirm = postInput["configPasswordConfirm"];

					// TryParse yields 0 on failure, so both a non-numeric and an out-of-range
					// value end in the same message; only 1 to 65535 pass.
					if (!int.TryParse(webServerPort, out var parsedWebServerPort) || parsedWebServerPort < 1 || parsedWebServerPort > 65535)
					{
						errorMessage = "Unable to read web server port value or the value is out of range.";
					}

					if (string.IsNullOrEmpty(configUser))
					{
						errorMessage = "Configuration user name was empty or not given.";
					}

					// Leaving both password fields empty keeps the current password; filling
					// either one forces a comparison.
					if (!string.IsNullOrEmpty(configPassword) || !string.IsNullOrEmpty(configPasswordConfirm))
					{
						if (configPassword != configPasswordConfirm)
						{
							errorMessage = "The two passwords do not match.";
						}
					}

					// Nothing is applied unless every check passed, so a partly valid form never
					// changes the configuration.
					if (errorMessage == null)
					{
						_configuration.WebserverPort = parsedWebServerPort;
						_configuration.Username = configUser;

						// The password is stored as a Base64 hash, never as plain text, and only
						// replaced when a new one was entered.
						if (!string.IsNullOrEmpty(configPassword))
						{
							_configuration.Password = Convert.ToBase64String(_userAuthorization.GetPasswordHash(configPassword));
						}

						// The server is reconfigured after the response is produced, with a two
						// second delay, so the page can reach the browser before the listener
						// changes port or credentials.
						finalizeAction = () =>
						{
							Thread.Sleep(2000);

							HttpServerConfigHelper.ReconfigureHttpServer(context.Server, _configuration, false);
						};
						
						// The in-memory configuration is already changed at this point; a failed
						// save only loses the changes at restart.
						if (SaveConfiguration())
						{
							successMessage = "The settings have been applied.";
						}
						else if(errorMessage == null)
						{
							errorMessage = "The settings have been applied but could not be saved. They will be lost at restart.";
						}

						_log.Info(string.Format("Server settings been changed. Request from IP {0}.", context.Request.RemoteEndPoint.Address));
					}
				}
			}

			// The form is filled from the current configuration, so after a successful POST it
			// shows the new values.
			var template = new ServerSettingsModuleTemplate(_configuration.WebserverPort.ToString(), _configuration.Username, errorMessage, infoMessage, successMessage);

			template.PushIndent("\t\t");
			var result = new WebUiInlineResult(Title, template.TransformText(), System.Net.HttpStatusCode.OK, finalizeAction);
			return new[] { result };
		}

		/// <summary>
		/// Overwrites CoreSettings.xml completely; returns false on any exception instead of
		/// throwing, so the caller can report a partial success.
		/// </summary>
		private bool SaveConfiguration()
		{
			try
			{
				var file = new FileInfo(_pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CoreSettings.xml"));
				// FileShare.Read lets others read the file while it is written, but blocks other
				// writers.
				using (var stream = file.Open(FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					_configuration.SaveToXml(stream);
					return true;
				}
			}
			catch (Exception)
			{
				_log.Warn("Unable to save the Core configuration. Setting changes since startup will be lost.");
				return false;
			}
		}
	}
}
