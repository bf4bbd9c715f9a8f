using System.Collections.Generic;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Table of the wired and wireless network ports with their hardware address, state and IPv4
    /// addresses.
    /// </summary>
    internal sealed class NetworkInfoModuleTemplate : WebUiTemplateBase
    {
        /// <summary>
        /// One network port as shown in the table.
        /// </summary>
        internal sealed class NetworkPortInfo
        {
            public NetworkPortInfo(string name, string description, string physicalAddress, string status, string ipAddresses, string subnetMasks)
            {
                Name = name;
                Description = description;
                PhysicalAddress = physicalAddress;
                Status = status;
                IpAddresses = ipAddresses;
                SubnetMasks = subnetMasks;
            }

            public string Name { get; }

            public string Description { get; }

            public string PhysicalAddress { get; }

            public string Status { get; }

            public string IpAddresses { get; }

            public string SubnetMasks { get; }
        }

        public List<NetworkPortInfo> NetworkInformation { get; } = new List<NetworkPortInfo>();

        public override string TransformText()
        {
            BeginTab("Network Information");
            foreach (var port in NetworkInformation)
            {
                Write("<h3>" + Html(port.Name) + "</h3>\r\n<table>\r\n");
                WriteRow("Description", port.Description);
                WriteRow("MAC address", port.PhysicalAddress);
                WriteRow("Status", port.Status);
                WriteRow("IP addresses", port.IpAddresses);
                WriteRow("Subnet masks", port.SubnetMasks);
                Write("</table>\r\n");
            }
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}
