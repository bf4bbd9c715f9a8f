/*
 * Tracks the IPv4 addresses of Ethernet and Wi-Fi adapters that are up, and reports to the
 * registered network users which addresses appeared and which went away. The constructor
 * subscribes to ExtendedNetworkChange, Start runs the first scan, and each later address-change
 * event triggers a new scan. A scan builds one info per address and sorts the infos into known and
 * new by value equality against the stored list. It then collects stored entries that were not
 * seen, and replaces the stored list with the known entries followed by the new ones. Dispose
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;

using Torverex.Base.Net;
using Torverex.Devices.Contracts.Internal.Network;

namespace Torverex.Devices.Network
{
    internal sealed class NetworkManager : INetworkManager, IDisposable
    {
        private readonly IEnumerable<INetworkUser> _networkUsers;
        /// <summary>
        /// Current known interfaces; each scan rebuilds the whole list, and it is exposed
        /// read-only.
        /// </summary>
        private readonly List<INetworkInterfaceInfo> _networkInterfaces = new List<INetworkInterfaceInfo>();

        public NetworkManager(IEnumerable<INetworkUser> networkUsers)
        {
            _networkUsers = networkUsers;
            // always use NetworkAddressChanged because it's more reliably listening for own changes in comparison to on windows to networkavailablechanged
            ExtendedNetworkChange.NetworkAddressChanged += RaiseNetworkAddressChanged;
        }

        /// <summary>
        /// On Unix this runs on ExtendedNetworkChange's polling thread; on other platforms it runs
        /// from the forwarded OS event.
        /// </summary>
        private void RaiseNetworkAddressChanged(object sender, EventArgs e)
        {
            OnNetworkChanged();
        }

        private void OnNetworkChanged()
        {
            var stillUsedList = new List<INetworkInterfaceInfo>();
            var addedList = new List<INetworkInterfaceInfo>();

            foreach (var netAdapter in NetworkInterface.GetAllNetworkInterfaces())
            {

                if ((netAdapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet || netAdapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                {
                    if (netAdapter.OperationalStatus == OperationalStatus.Up)
                    {
                        // Infos arrive with only mask and address; MAC, name and description are
                        // set below, before the comparison, so a changed name or MAC makes an
                        // address count as removed and then added again.
                        var infos = GetInfos(netAdapter);
                        var mac = netAdapter.GetPhysicalAddress();

                        for (var j = 0; j < infos.Count; j++)
                        {
                            var info = infos[j];

                            for (var k = 0; k < j; k++)
                            {
                                var previousInfo = infos[k];

                                if (Equals(info.SubnetMask, previousInfo.SubnetMask) && SubnetEquals(info.IpAddress, previousInfo.IpAddress, info.SubnetMask))
                                {
                                    break;
                                }
                            }

                            info.MacAddress = mac;
                            info.Name = netAdapter.Name;
                            info.Description = netAdapter.Description;

                            // Contains uses NetworkInterfaceInfo's value equality, which covers
                            // all five fields.
                            if (_networkInterfaces.Contains(info))
                            {
                                // already existing
                                stillUsedList.Add(info);
                            }
                            else
                            {
                                addedList.Add(info);
                            }
                        }
                    }
                }
            }

            var notExistingAnymore = new List<INetworkInterfaceInfo>();

            // A stored entry missing from stillUsedList is either gone or changed in some field,
            // e.g. the same address with a new mask.
            foreach (var checkedInfo in _networkInterfaces)
            {
                if (!stillUsedList.Contains(checkedInfo))
                {
                    // removed from available interfaces
                    notExistingAnymore.Add(checkedInfo);
                }
            }

            // Known entries keep their relative order and are placed before the new ones.
            _networkInterfaces.Clear();
            _networkInterfaces.AddRange(stillUsedList);
            _networkInterfaces.AddRange(addedList);

            foreach (var networkUser in _networkUsers)
            {
                if (!Equals(addedList, notExistingAnymore))
                {
                    networkUser.AvailableNetworkInterfacesChanged(addedList, notExistingAnymore);
                }
            }
        }

        /// <summary>
        /// Unix and macOS read addresses through UnixIpInfoTools, passing Item2 as the mask and
        /// Item1 as the address; other platforms take the IPv4 unicast addresses with their
        /// IPv4Mask.
        /// </summary>
        private static IList<INetworkInterfaceInfo> GetInfos(NetworkInterface netAdapter)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                var unixInfos = UnixIpInfoTools.GetIPv4Mask(netAdapter.Name);

                var nwInterfaceInfos = new List<INetworkInterfaceInfo>(unixInfos.Count);

                foreach (var addrInfo in unixInfos)
                {
                    nwInterfaceInfos.Add(new NetworkInterfaceInfo(addrInfo.Item2, addrInfo.Item1));
                }

                return nwInterfaceInfos;
            }
            else
            {
                var infos = new List<INetworkInterfaceInfo>();

                foreach (var info in netAdapter.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        infos.Add(new NetworkInterfaceInfo(info.IPv4Mask, info.Address));
                    }
                }

                return infos;
            }
        }

        public bool SubnetEquals(IPAddress ipAddress1, IPAddress ipAddress2, IPAddress mask)
        {
            if (ipAddress1 == null || ipAddress2 == null || mask == null) return false;

            if (System.Net.Sockets.AddressFamily.InterNetwork != ipAddress1.AddressFamily || System.Net.Sockets.AddressFamily.InterNetwork != ipAddress2.AddressFamily || System.Net.Sockets.AddressFamily.InterNetwork != mask.AddressFamily)
                return false;
            if (ipAddress1.Equals(ipAddress2)) return true;
            //equalizing broadcast here is not necesssary
            var intAddress1 = ipAddress1.Address;
            // Address keeps the bytes of the address and of the mask in the same layout, so the
            // bitwise AND clears the same bits whatever the byte order.
            var intAddress2 = ipAddress2.Address;
            var intSubnet = mask.Address;
            return (intAddress1 & intSubnet) == (intAddress2 & intSubnet);
        }

        /// <summary>
        /// Runs the first scan; until it is called the list stays empty unless an address-change
        /// event arrives first.
        /// </summary>
        public void Start()
        {
            OnNetworkChanged();
        }

        public IReadOnlyList<INetworkInterfaceInfo> AvailableNetworkInterfaces
        {
            get
            {
                // Wraps the live list without copying it, so the results of later scans show
                // through the wrapper.
                return new ReadOnlyCollection<INetworkInterfaceInfo>(_networkInterfaces);
            }
        }

        public void Dispose()
        {
            // After this, address-change events no longer trigger scans.
            ExtendedNetworkChange.NetworkAddressChanged -= RaiseNetworkAddressChanged;
        }
    }
}
