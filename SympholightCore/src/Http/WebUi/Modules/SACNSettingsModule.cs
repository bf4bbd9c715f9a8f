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
    /// Implements the sACN settings module.
    /// </summary>
    internal class SACNSettingsModule : IWebUiModule
	{
        private readonly ILog _log = LogManager.GetLogger("Log", "Web UI");

        private readonly ISympholightConfigurationInternal _configuration;
        private readonly IPathHelper _pathHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="SACNSettingsModule"/> class.
        /// </summary>
        /// <param name="configuration">The system configuration.</param>
        /// <param name="pathHelper">The path helper.</param>
        public SACNSettingsModule(ISympholightConfigurationInternal configuration, IPathHelper pathHelper)
        {
            this._configuration = configuration;
            this._pathHelper = pathHelper;
            this.Title = "sACN Settings";
            this.Uri = "SACNSettings";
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

            // Post input is shared across modules, so settingsId selects this module's form.
            // postInput may be null, and the ?. operator handles that.
            if(postInput?["settingsId"] == "SACNSettings" && context.Request.HttpMethod == HttpMethod.Post)
            {
                string sacnEnabled = postInput["sacnEnabled"];
                // An unchecked checkbox is not posted, so a missing value means off. Only "on"
                // enables.
                this._configuration.SacnEnabled = !string.IsNullOrEmpty(sacnEnabled) && sacnEnabled == "on";

                string sacnUseOptimizedTiming = postInput["sacnUseOptimizedTiming"];
                this._configuration.SacnUseOptimizedTiming = !string.IsNullOrEmpty(sacnUseOptimizedTiming) && sacnUseOptimizedTiming == "on";

                // Set before saving; if the save fails, the template receives both messages.
                validationMessage = "Configuration saved.";
                if(!this.SaveConfiguration())
                {
                    errorMessage = "Unable to save configuration.";
                }
            }

            SACNSettingsModuleTemplate template = new SACNSettingsModuleTemplate(errorMessage, validationMessage, this._configuration.SacnEnabled, this._configuration.SacnUseOptimizedTiming);
            template.PushIndent("\t\t");
            IWebUiModuleResult result = new WebUiInlineResult(this.Title, template.TransformText());
            return new[] { result };
        }

        #endregion

        /// <summary>
        /// Writes to the same CoreSettings.xml path as RestApiSettingsModule. Each save writes the
        /// whole configuration, replacing the file's previous content.
        /// </summary>
        private bool SaveConfiguration()
        {
            try
            {
                FileInfo targetFile = new FileInfo(this._pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CoreSettings.xml"));
                using (FileStream stream = targetFile.Open(FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    this._configuration.SaveToXml(stream);
                    return true;
                }
            }
            catch(Exception)
            {
                // Any failure is only logged as a warning. The caller reports it through the error
                // message.
                this._log.Warn("Unable to save the Core configuration.");
                return false;
            }
        }
    }
}
