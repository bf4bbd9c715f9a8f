/*
 * Lets the advanced network page read and change the ENet and Art-Net IP deny lists and the sACN
 * local interface. A qualifying POST validates both lists, copies all three values into the shared
 * configuration, pushes the ENet list to the ENet manager and writes the configuration to disk.
 * Every request then renders the page from the configuration's current values.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using log4net;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
    internal class NetworkAdvancedSettingsModule : IWebUiModule
    {
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly IPathHelper _pathHelper;
        private readonly IENetManager _enetManager;
        private readonly log4net.ILog _log = LogManager.GetLogger("Log", "Web UI");

        public NetworkAdvancedSettingsModule(
            ISympholightConfigurationInternal configuration,
            IPathHelper pathHelper,
            IENetManager enetManager)
        {
            _configuration = configuration;
            _pathHelper = pathHelper;
            _enetManager = enetManager;
            Title = "Advanced Network Settings";
            Uri = "networkAdvancedSettings";
        }

        public string Title { get; }
        public string Uri { get; }
        public bool RequiresSharedPostInput => true;

        public IWebUiModuleResult[] Handle(
            HttpContext context,
            MenuEntry callingMenu,
            string shortUri,
            bool usesAuthentication,
            NameValueCollection postInput)
        {
            var errorMessage = default(string);
            var confirmMessage = default(string);

            // Only a POST whose settingsId is advancedSettings changes anything; any other request
            // just renders the page.
            if (postInput?["settingsId"] == "advancedSettings"
            && context.Request.HttpMethod == HttpMethod.Post)
            {
                var enetFilter = (postInput["enetFilter"] ?? string.Empty)
                    .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                var artnetFilter = (postInput["artnetFilter"] ?? string.Empty)
                    .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // The sACN interface is stored as given without validation, and a missing field
                // clears it.
                var sacnLocalInterface = postInput["sacnLocalInterface"] ?? string.Empty;

                // Each loop stops at its first bad entry. Because the Art-Net loop runs
                // afterwards, its error replaces an ENet one. IPAddress.TryParse also accepts
                // shortened forms such as "10.1", which are stored exactly as typed.
                foreach (var a in enetFilter)
                {
                    if (!IPAddress.TryParse(a, out _))
                    {
                        errorMessage = "Invalid IP address format: " + a;
                        break;
                    }
                }

                foreach (var a in artnetFilter)
                {
                    if (!IPAddress.TryParse(a, out _))
                    {
                        errorMessage = "Invalid IP address format: " + a;
                        break;
                    }
                }

                if (errorMessage == null)
                {
                    // The configuration and the ENet manager are updated before saving, so the new
                    // values stay in effect in memory even if the save fails.
                    _configuration.DisabledEnetIpAddresses = new System.Collections.Generic.List<string>(enetFilter);
                    _configuration.ArtNetIpDenyList = new System.Collections.Generic.List<string>(artnetFilter);
                    _configuration.SacnLocalInterface = sacnLocalInterface;
                    _enetManager.InterfaceFilter = enetFilter;

                    if (!SaveConfiguration())
                    {
                        errorMessage = "Unable to save configuration.";
                    }
                    else
                    {
                        confirmMessage = "Configuration saved.";
                    }
                }
            }

            // The lists are rendered from the configuration rather than from the posted text, so
            // after a save they come back rejoined as "a, b".
            var enetBlockedIps = string.Empty;

            if (_configuration.DisabledEnetIpAddresses != null)
            {
                enetBlockedIps = string.Join(", ", _configuration.DisabledEnetIpAddresses);
            }

            var artnetBlockedIps = string.Empty;

            if (_configuration.ArtNetIpDenyList != null)
            {
                artnetBlockedIps = string.Join(", ", _configuration.ArtNetIpDenyList);
            }

            var template = new NetworkAdvancedSettingsModuleTemplate(
                enetBlockedIps,
                artnetBlockedIps,
                _configuration.SacnLocalInterface ?? string.Empty,
                errorMessage,
                confirmMessage
            );

            template.PushIndent("\t\t");

            var res = new WebUiInlineResult(
                Title,
                template.TransformText(),
                System.Net.HttpStatusCode.OK
            );

            return new IWebUiModuleResult[] { res };
        }

        /// <summary>
        /// Writes the whole configuration as XML to CoreSettings.xml under the local data root,
        /// truncating the old file. Any failure is logged as a warning and reported as false
        /// instead of being thrown.
        /// </summary>
        private bool SaveConfiguration()
        {
            try
            {
                var path = _pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CoreSettings.xml");

                using (var stream = new FileInfo(path).Open(FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    _configuration.SaveToXml(stream);
                    return true;
                }
            }
            catch (Exception)
            {
                _log.Warn("Unable to save the Core configuration.");
                return false;
            }
        }
    }
}
