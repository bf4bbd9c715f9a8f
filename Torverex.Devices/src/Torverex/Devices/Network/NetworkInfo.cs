/*
 * Holds the current list of active adapters and raises Changed when that list changes. The static
 * constructor scans once on the calling thread, then hooks the system's address-change
 * notification. Each notification starts a background rescan that first waits one second. A scan
 * keeps adapters that are up, of a listed type and with at least one address, sorts them by name
 * and swaps them in only if they differ from the current list. If a scan fails, another delayed
 * scan is queued.
 */
namespace Torverex.Devices.Network
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Threading.Tasks;

	public static class NetworkInfo
	{
		#region StaticFields and Constants
		private static IReadOnlyCollection<AdapterInfo> _adapters = new List<AdapterInfo>().AsReadOnly();

		private static volatile bool _restarting;

		/// <summary>
		/// Only these interface types are reported, so loopback, tunnel and other kinds never
		/// appear in Adapters.
		/// </summary>
		private static readonly List<NetworkInterfaceType> ModeInterfaceTypes = new List<NetworkInterfaceType>
																				{
																					NetworkInterfaceType.Ethernet,
																					NetworkInterfaceType.FastEthernetT,
																					NetworkInterfaceType.FastEthernetFx,
																					NetworkInterfaceType.Wireless80211,
																					NetworkInterfaceType.GigabitEthernet
																				};
		#endregion

		#region Constructors and Destructors
		static NetworkInfo()
		{
			NetworkChange.NetworkAddressChanged += (sender,
													args) =>
												   {
													   // Notifications that arrive during a pending scan's
													   // one-second wait are dropped. A burst of address
													   // changes therefore leads to a single rescan.
													   if (_restarting)
														   return;

													   Task.Run(() => Check(false));
												   };

			Check(true);
		}
		#endregion

		public static IReadOnlyCollection<AdapterInfo> Adapters => _adapters;

		public static event EventHandler Changed;

		private static void Check(bool initialize)
		{
			if (!initialize)
			{
				_restarting = true;
				// This blocking wait runs on a pool thread started by Task.Run and sets
				// _restarting for its duration.
				Task.Delay(1000).Wait();
				_restarting = false;
			}

			List<AdapterInfo> newAdapters = new List<AdapterInfo>();
			try
			{
				NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
				foreach (NetworkInterface networkInterface in networkInterfaces)
				{
					if (networkInterface.OperationalStatus != OperationalStatus.Up)
						continue;

					if (!ModeInterfaceTypes.Contains(networkInterface.NetworkInterfaceType))
						continue;

					List<(System.Net.IPAddress,
						System.Net.IPAddress)> ipv4Adresses = new List<(System.Net.IPAddress, System.Net.IPAddress)>();
					List<System.Net.IPAddress> ipv6Adresses = new List<System.Net.IPAddress>();
					// A failure reading one adapter's addresses skips only that adapter, and the
					// scan goes on with the rest.
					try
					{
						foreach (UnicastIPAddressInformation ipAddressInfo in networkInterface.GetIPProperties().UnicastAddresses)
						{
							if (ipAddressInfo.Address.AddressFamily == AddressFamily.InterNetwork)
							{
								ipv4Adresses.Add((ipAddressInfo.Address, ipAddressInfo.IPv4Mask));
							}
							else if (ipAddressInfo.Address.AddressFamily == AddressFamily.InterNetworkV6)
							{
								ipv6Adresses.Add(ipAddressInfo.Address);
							}
						}
					}
					catch (Exception)
					{
						//Fields may be null for invalid ipv6 addresses. I'll just ignore them.
						continue;
					}

					// An adapter with neither IPv4 nor IPv6 unicast addresses is left out.
					if (ipv4Adresses.Count == 0 && ipv6Adresses.Count == 0)
						continue;

					newAdapters.Add(new AdapterInfo(networkInterface,
													networkInterface.Description,
													networkInterface.GetPhysicalAddress(),
													ipv4Adresses.AsReadOnly(),
													ipv6Adresses.AsReadOnly()));
				}

				// An ordinal sort by description gives a stable order, so the comparison below
				// does not report a change just because the system enumerated adapters
				// differently.
				newAdapters.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

				// An unchanged list leaves _adapters as it is and raises no event.
				if (Adapters.SequenceEqual(newAdapters))
					return;

				// Swaps in the whole new list at once, so a reader of Adapters sees either the old
				// list or the new one.
				System.Threading.Interlocked.Exchange(ref _adapters, newAdapters);
				Changed?.Invoke(null,
								EventArgs.Empty);
			}
			catch (Exception)
			{
				// Well, the ip addresses may be borked again. Try later...
				Task.Run(() => Check(false));
			}
		}
	}
}
