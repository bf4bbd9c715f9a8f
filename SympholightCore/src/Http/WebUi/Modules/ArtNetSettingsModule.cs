using System;
using System.IO;
using Torverex.Contracts.Internal;
using System.Collections.Specialized;
using log4net;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;
namespace SympholightCore.Http.WebUi.Modules
{
    /// <summary>
    /// Implements the Art-Net settings module.
    /// </summary>
    internal class ArtNetSettingsModule : IWebUiModule
    {
        private readonly ILog _log = LogManager.GetLogger("Log", "Web UI");

        private readonly ISympholightConfigurationInternal _configuration;
        private readonly IPathHelper _pathHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtNetSettingsModule"/> class.
        /// </summary>
        /// <param name="configuration">The system configuration.</param>
        /// <param name="pathHelper">The path helper.</param>
        public ArtNetSettingsModule(ISympholightConfigurationInternal configuration, IPathHelper pathHelper)
        {
            this._configuration = configuration;
            this._pathHelper = pathHelper;
            this.Title = "Art-Net Settings";
            this.Uri = "ArtNetSettings";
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
        /// <param name="shortUri">The URI after the menu URI in the HTTP context.</param>
        /// <param name="usesAuthentication">A value indicating whether the administrative interface requires authentication.</param>
        /// <param name="postInput">The input sent via a POST request, shared across all modules.</param>
        /// <returns>A list of results to serve to the user.</returns>
        public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
        {
            string errorMessage = null;
            string validationMessage = null;

            // Post input is shared across modules, so settingsId selects this module's form.
            if (postInput?["settingsId"] == "ArtNetSettings" && context.Request.HttpMethod == HttpMethod.Post)
            {
                // An unchecked checkbox is not posted, so a missing value means off.
                this._configuration.ArtNetEnabled = postInput["artNetEnabled"] == "on";
                this._configuration.ArtNetSync = postInput["artNetSync"] == "on";
                this._configuration.ArtNetUseOptimizedTiming = postInput["artNetUseOptimizedTiming"] == "on";
                this._configuration.ArtNetDefaultInterface = postInput["artNetDefaultInterface"] ?? string.Empty;

                validationMessage = "Configuration saved.";
                if (!this.SaveConfiguration())
                {
                    errorMessage = "Unable to save configuration.";
                }
                _log.Info($"Art-Net settings have been changed. Request from IP {context.Request.RemoteEndPoint.Address}.");
            }

            ArtNetSettingsModuleTemplate template = new ArtNetSettingsModuleTemplate(errorMessage, validationMessage, this._configuration.ArtNetEnabled,
                this._configuration.ArtNetSync, this._configuration.ArtNetUseOptimizedTiming, this._configuration.ArtNetDefaultInterface);
            template.PushIndent("\t\t");
            IWebUiModuleResult result = new WebUiInlineResult(this.Title, template.TransformText());
            return new[] { result };
        }

        #endregion

        /// <summary>
        /// Writes the whole configuration to CoreSettings.xml, replacing the file's previous content.
        /// </summary>
        private bool SaveConfiguration()
        {
            try
            {
                FileInfo targetFile = new FileInfo(this._pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CoreSettings.xml"));
                using (FileStream stream = targetFile.Open(FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    this._configuration.SaveToXml(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Unable to save the configuration.", ex);
                return false;
            }
        }
    }
}
