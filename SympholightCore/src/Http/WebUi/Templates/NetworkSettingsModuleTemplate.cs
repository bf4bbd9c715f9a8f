using Torverex.Contracts.Internal;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of the address configuration of one network port. The port is named in the hidden
    /// field networkId, so each port posts its own form.
    /// </summary>
    internal sealed class NetworkSettingsModuleTemplate : WebUiTemplateBase
    {
        public NetworkSettingsModuleTemplate(string networkId, NetworkPortConfiguration configuration, string ipAddress, string subnetMask,
            string gateway, string errorMessage, string successMessage)
        {
            NetworkId = networkId;
            Configuration = configuration;
            IpAddress = ipAddress;
            SubnetMask = subnetMask;
            Gateway = gateway;
            ErrorMessage = errorMessage;
            SuccessMessage = successMessage;
        }

        public string NetworkId { get; }

        public NetworkPortConfiguration Configuration { get; }

        public string IpAddress { get; }

        public string SubnetMask { get; }

        public string Gateway { get; }

        public string ErrorMessage { get; }

        public string SuccessMessage { get; }

        public override string TransformText()
        {
            BeginForm("Network port " + NetworkId, "networkSettings");
            WriteMessages(ErrorMessage, null, SuccessMessage);
            Write("<input type=\"hidden\" name=\"networkId\" value=\"" + Html(NetworkId) + "\">\r\n");
            Write("<tr><th><label for=\"netConfig_" + Html(NetworkId) + "\">Configuration</label></th><td><select id=\"netConfig_" + Html(NetworkId) + "\" name=\"netConfig\">");
            // Every configuration other than DHCP client and static shows as the automatic one.
            WriteOption("DHCP Client", Configuration == NetworkPortConfiguration.DhcpClient);
            WriteOption("Static", Configuration == NetworkPortConfiguration.Static);
            WriteOption("Automatic DHCP Client or Server", Configuration != NetworkPortConfiguration.DhcpClient && Configuration != NetworkPortConfiguration.Static);
            Write("</select></td></tr>\r\n");
            WriteInput("IP address", "ipAddress", IpAddress);
            WriteInput("Subnet mask", "subnetMask", SubnetMask);
            WriteInput("Gateway", "gateway", Gateway);
            EndForm();
            return GenerationEnvironment.ToString();
        }

        private void WriteOption(string value, bool isSelected)
        {
            Write("<option value=\"" + Html(value) + "\"" + (isSelected ? " selected" : string.Empty) + ">" + Html(value) + "</option>");
        }
    }
}
