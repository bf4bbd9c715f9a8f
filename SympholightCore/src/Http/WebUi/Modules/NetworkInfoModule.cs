/*
 * Renders a read-only table of the host's Ethernet and Wi-Fi adapters, showing name, description,
 * MAC address, operational status, IPv4 addresses and subnet masks, and serves only the module's
 * root URI.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Devices.ENet.Management;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	internal sealed class NetworkInfoModule : IWebUiModule
	{
		public NetworkInfoModule()
		{
			Title = "Network Information";
			Uri = "networkInfo";
		}

		public string Title { get; }
		public string Uri { get; }
		public bool RequiresSharedPostInput => false;

		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
		{
			// Any sub-path returns null. So does any exception while reading adapters, which means
			// a partial table is never returned.
			if (!string.IsNullOrEmpty(shortUri) && shortUri != "/")
			{
				return null;
			}

			var template = new NetworkInfoModuleTemplate();

			try
			{
				foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
				{
					// Adapters of every other type, such as loopback or tunnels, are skipped.
					if (adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
						adapter.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
					{
						continue;
					}

					var v4Addresses = ENetPort.GetIPv4Info(adapter);

					var physicalAddress = string.Empty;
					var addressBytes = adapter.GetPhysicalAddress().GetAddressBytes();

					// Formats the MAC address as uppercase hex pairs joined by colons, so bytes 00
					// 1A 2B become "00:1A:2B"; an adapter without one gets an empty string.
					for (var s = 0; s < addressBytes.Length; s++)
					{
						physicalAddress += $"{addressBytes[s]:X2}";
						if (s != addressBytes.Length - 1)
						{
							physicalAddress += ":";
						}
					}

					var ipAddresses = string.Empty;
					var subnetMasks = string.Empty;

					// Addresses and masks are joined in the same order, so the n-th mask belongs
					// to the n-th address; with no IPv4 address, both columns show "unknown".
					for (int i = 0, p = v4Addresses.Count; i < p; i++)
					{
						var (address, subnetMask) = v4Addresses[i];

						ipAddresses += address.ToString();
						subnetMasks += subnetMask.ToString();

						if (i != p - 1)
						{
							ipAddresses += ", ";
							subnetMasks += ", ";
						}
					}

					if (string.IsNullOrEmpty(ipAddresses))
						ipAddresses = "unknown";

					if (string.IsNullOrEmpty(subnetMasks))
						subnetMasks = "unknown";

					template.NetworkInformation.Add(
						new NetworkInfoModuleTemplate.NetworkPortInfo(
							adapter.Name,
							adapter.Description,
							physicalAddress,
							adapter.OperationalStatus.ToString(),
							ipAddresses,
							subnetMasks
						)
					);
				}

				template.PushIndent("\t\t");

				var html = template.TransformText();
				return new IWebUiModuleResult[] { new WebUiInlineResult("Network Information", html, HttpStatusCode.OK) };
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
