/*
 * Shows and applies per-interface IP settings. A POST validates the mode, address, mask and target
 * interface, then hands a NetworkPortSettings to the platform. Afterwards, on Unix only, every
 * interface under /sys/class/net except lo gets a panel built from the platform's stored settings;
 * on other platforms the result is empty.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Torverex.Contracts.Internal;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using log4net;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	internal sealed class NetworkSettingsModule : IWebUiModule
	{
		private readonly IPlatformFeatures _platformFeatures;

		private readonly ILog _log = LogManager.GetLogger("Log", "Web UI");

		public NetworkSettingsModule(IPlatformFeatures platformFeatures)
		{
			_platformFeatures = platformFeatures;

			Title = "Network Settings";
			Uri = "networkSettings";
		}
		public string Title { get; }
		public string Uri { get; }
		public bool RequiresSharedPostInput => true;

		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
		{
			if (!string.IsNullOrEmpty(shortUri) && shortUri != "/")
			{
				return null;
			}

			var errorMessage = default(string);
			var confirmMessage = default(string);
			var selectedNetworkId = default(string);

			if (context.Request.HttpMethod == HttpMethod.Post)
			{
				var configuration = NetworkPortConfiguration.AutoDhcp;

				// The mode must be one of the three exact labels. Anything else, including a
				// missing field, is an error even though AutoDhcp is preselected.
				switch (postInput["netConfig"])
				{
					case "DHCP Client":
						configuration = NetworkPortConfiguration.DhcpClient;
						break;

					case "Static":
						configuration = NetworkPortConfiguration.Static;
						break;

					case "Automatic DHCP Client or Server":
						configuration = NetworkPortConfiguration.AutoDhcp;
						break;

					default:
						errorMessage = "Invalid network configuration.";
						break;
				}

				// Checks run in sequence and each failure overwrites errorMessage, so only the
				// last failing check is reported. A bad address with no networkId shows "No
				// interface to configure was provided." Address and mask are required even for
				// DHCP modes.
				if (!IPAddress.TryParse(postInput["ipAddress"], out var ipAddress))
				{
					errorMessage = "Unable to parse the IP Address.";
				}

				if (!IPAddress.TryParse(postInput["subnetMask"], out var subnetMask))
				{
					errorMessage = "Unable to parse the Subnet Mask.";
				}

				// The gateway is optional; an empty or invalid value becomes 0.0.0.0.
				if (!IPAddress.TryParse(postInput["gateway"], out var gateway))
				{
					gateway = IPAddress.Any;
				}

				// Read outside the success branch so that an error or confirmation appears on the
				// panel of the interface that was posted.
				selectedNetworkId = postInput["networkId"];

				if (string.IsNullOrWhiteSpace(selectedNetworkId))
				{
					errorMessage = "No interface to configure was provided.";
				}

				if (errorMessage == null)
				{
					var portSettings = new NetworkPortSettings(
						configuration,
						new IpAddress(ipAddress),
						new IpAddress(subnetMask),
						new IpAddress(gateway)
					);

					_platformFeatures.ApplyNetworkSettings(selectedNetworkId, portSettings);

					confirmMessage = "The network settings have been applied successfully.";
					_log.Info($"Sympholight network configuration was changed from IP: {context.Request.RemoteEndPoint.Address}.");
				}
			}

			var results = new List<IWebUiModuleResult>();
			var interfaces = new List<IWebUiModuleResult>();
			var externalInterfaces = new List<IWebUiModuleResult>();

			if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
			{
				var portSettings = _platformFeatures.NetworkSettings;

				try
				{
					var directory = new DirectoryInfo("/sys/class/net");

					foreach (var iface in directory.GetDirectories())
					{
						if (iface.Name == "lo")
						{
							continue;
						}

						// Interfaces with no stored settings get a default mode, AutoDhcp for eth0
						// and DhcpClient for the rest, with every address shown as 0.0.0.0.
						if (!portSettings.TryGetValue(iface.Name, out var interfaceSettings))
						{
							interfaceSettings = new NetworkPortSettings(
								iface.Name == "eth0"
									? NetworkPortConfiguration.AutoDhcp
									: NetworkPortConfiguration.DhcpClient,
								null,
								null,
								null
							);
						}

						var networkPortSettingsModuleTemplate = new NetworkSettingsModuleTemplate(
							iface.Name,
							interfaceSettings.Configuration,
							interfaceSettings.IpAddress?.ManagedAddress.ToString() ?? "0.0.0.0",
							interfaceSettings.SubnetMask?.ManagedAddress.ToString() ?? "0.0.0.0",
							interfaceSettings.Gateway?.ManagedAddress.ToString() ?? "0.0.0.0",
							selectedNetworkId == iface.Name ? errorMessage : null,
							selectedNetworkId == iface.Name ? confirmMessage : null
						);

						networkPortSettingsModuleTemplate.PushIndent("\t\t");

						// Names starting with "eth" are listed first as internal and the rest
						// afterwards as external, each group in directory order.
						if (iface.Name.StartsWith("eth", System.StringComparison.Ordinal))
						{
							interfaces.Add(new WebUiInlineResult(
								$"Internal Network configuration ({iface.Name})",
								networkPortSettingsModuleTemplate.TransformText(),
								HttpStatusCode.OK));
						}
						else
						{
							externalInterfaces.Add(new WebUiInlineResult(
								$"External Network configuration ({iface.Name})",
								networkPortSettingsModuleTemplate.TransformText(),
								HttpStatusCode.OK));
						}
					}
				}
				catch (System.Exception)
				{
					//* Ignore
				}
			}

			// An error while enumerating stops the listing but keeps the panels already built.
			results.AddRange(interfaces);
			results.AddRange(externalInterfaces);

			return results.ToArray();
		}
	}
}
