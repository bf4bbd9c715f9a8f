using System;
using System.IO;
using System.Linq;
using log4net;
using HttpMultipartParser;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;
using Torverex.Contracts.Internal;
using System.Collections.Specialized;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Implements the REST API settings module.
	/// </summary>
	internal sealed class RestApiSettingsModule : IWebUiModule
	{
		private readonly ILog _log = LogManager.GetLogger("Log", "Web UI");
		private readonly SympholightHardwareBase _hardwareBase;

		private readonly ISympholightConfigurationInternal _configuration;
		private readonly IPathHelper _pathHelper;

		/// <summary>
		/// Initializes a new instance of the <see cref="RestApiSettingsModule"/> class.
		/// </summary>
		/// <param name="hardwareBase">The sympholight hardware base currently running.</param>
		/// <param name="configuration">The system configuration.</param>
		/// <param name="pathHelper">The path helper.</param>
		public RestApiSettingsModule(SympholightHardwareBase hardwareBase, ISympholightConfigurationInternal configuration, IPathHelper pathHelper)
		{
			this._hardwareBase = hardwareBase;
			this._configuration = configuration;
			this._pathHelper = pathHelper;
			this.Title = "REST API Settings";
			this.Uri = "restApiSettings";
		}

		#region IWebUiModule Members

		/// <summary>
		/// Gets the menu title of this module.
		/// </summary>
		public string Title { get; }

		/// <summary>
		/// Gets the URL of this module.
		/// </summary>
		public string Uri { get; }

		/// <summary>
		/// Gets a value indicating whether the administrative interface must provide post input shared across all modules.
		/// </summary>
		/// <returns></returns>
		public bool RequiresSharedPostInput
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Handles a request to this module.
		/// </summary>
		/// <param name="context">The HTTP context to handle.</param>
		/// <param name="callingMenu">The menu that called this module.</param>
		/// <param name="shortUri">The URI after the module URI in the HTTP context.</param>
		/// <param name="usesAuthentication">A value indicating whether the administrative interface requires authentication.</param>
		/// <param name="postInput">The input sent via a POST request. This object is shared across all modules and the current module should only consider the parameters relevant to itself.</param>
		/// <returns>
		///     A list of results to serve to the user.
		/// </returns>
		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
		{
			string errorMessage = null;
			string validationMessage = null;

			// Only the multipart form POST saves settings. Any other request, including a plain
			// POST, only renders the page.
			bool isMultipartRequest = shortUri.EndsWith("multipartFormData", StringComparison.InvariantCultureIgnoreCase);

			// Would be false for emulator hardware bases, but SympholightHardwareBase has none; it is passed to the page template.
			bool allowConfigurationChange = true;

			if (context.Request.HttpMethod == HttpMethod.Post && isMultipartRequest)
			{
				// Multipart data is used because POST requests require a file upload and multipart/form-data is the
				// only means of uploading a file via a POST request.
				MultipartFormDataParser parser = new MultipartFormDataParser(context.Request.InputStream);
				// An unchecked checkbox is absent from the form, so a missing value means off and
				// only the exact text "on" enables.
				string rest = parser.GetParameterValue("enableRestHttp");
				this._configuration.EnableRestHttp = !string.IsNullOrEmpty(rest) && rest == "on";

				string restS = parser.GetParameterValue("enableRestHttps");
				this._configuration.EnableRestHttps = !string.IsNullOrEmpty(restS) && restS == "on";

				string useOwnSslCertificate = parser.GetParameterValue("useOwnSslCertificate");
				this._configuration.UseOwnSslCertificate = !string.IsNullOrEmpty(useOwnSslCertificate) && useOwnSslCertificate == "on";

				string certificatePassword = parser.GetParameterValue("certificatePassword");
				// The password is set on every submission, whether or not a new certificate is
				// uploaded.
				this._configuration.SetSslCertificatePassword(certificatePassword);

				FilePart filePart = parser.Files.FirstOrDefault();

				// Only the first uploaded file is used. An empty or missing upload keeps the
				// previous certificate path.
				if (filePart != null && filePart.Data.Length != 0)
				{
					try
					{
						// The fixed file name overwrites any earlier upload. The configuration
						// path is set only after the write succeeds.
						string filePath = Path.Combine(this._pathHelper.SettingsRootDirectory, "certificate.pfx");
						using (FileStream writeStream = File.Create(filePath))
						{
							filePart.Data.CopyTo(writeStream);
						}
						this._configuration.SslCertificateFilename = filePath;
					}
					catch (IOException ex) // Disk IO-related issues
					{
						errorMessage = "Unable to write the certificate file to the settings root directory. I/O error on writing to '" + this._pathHelper.SettingsRootDirectory + "'";
						this._log.Error(errorMessage, ex);
					}
					catch (UnauthorizedAccessException ex) // Missing access rights on target folder
					{
						errorMessage = "Unable to write the certificate file to the settings root directory. Unauthorized access to '" + this._pathHelper.SettingsRootDirectory + "'";
						this._log.Error(errorMessage, ex);
					}
				}

				// A failed certificate write skips the save, but the settings above have already
				// been changed in memory.
				if (string.IsNullOrEmpty(errorMessage))
				{
					validationMessage = "Configuration saved. The settings will be applied after a restart of the system.";
					// On failure both the saved message and the error are passed to the template.
					if (!this.SaveConfiguration())
					{
						errorMessage = "Unable to save configuration. The settings will be lost after a restart of the system.";
					}
				}
			}

			// Built from the configuration after any save, so the page shows the values now held
			// in memory.
			RestApiSettingsModuleTemplate template = new RestApiSettingsModuleTemplate(this._configuration.EnableRestHttp, this._configuration.EnableRestHttps, allowConfigurationChange, this._configuration.UseOwnSslCertificate, this._configuration.SslCertificateFilename, this._configuration.SslCertificatePassword, errorMessage, validationMessage);
			template.PushIndent("\t\t");
			IWebUiModuleResult result = new WebUiInlineResult(this.Title, template.TransformText());
			return new[] { result };
		}

		#endregion

		private bool SaveConfiguration()
		{
			try
			{
				FileInfo targetFile = new FileInfo(this._pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CoreSettings.xml"));
				// FileMode.Create truncates an existing file. FileShare.Read lets other readers
				// open it during the write.
				using (FileStream stream = targetFile.Open(FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					this._configuration.SaveToXml(stream);
					return true;
				}
			}
			catch (Exception)
			{
				this._log.Warn("Unable to save the Core configuration. Setting changes since startup will be lost.");
				return false;
			}
		}
	}
}
