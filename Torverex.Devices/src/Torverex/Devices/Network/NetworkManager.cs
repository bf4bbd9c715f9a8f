/*
 * Tracks the IPv4 addresses of up Ethernet and Wi-Fi adapters and tells registered users which
 * entries appeared or disappeared. The constructor subscribes to
 * ExtendedNetworkChange.NetworkAddressChanged, Start runs the first scan, and each later address
 * change triggers a rescan. A scan builds one info object per address and compares it with the
 * previous snapshot in _availableNetworkInterfaces. It then replaces that snapshot and passes the
 * added and removed lists to every user. Dispose detaches the event handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation; // Master namespace containing NetworkInterface & NetworkAddressChanged event

using Torverex.Base.Net;
using Torverex.Devices.Contracts.Internal.Network;



namespace Torverex.Devices.Network
{
    /// <summary>
    /// Manages network interfaces.
    /// </summary>
    /// <remarks>
    /// Currently only works with IPv4 due to the way the Unix scripts work.
    /// </remarks>
    class NetworkManager
        : INetworkManager, IDisposable
    {

        #region Fields


        /// <summary>
        /// Stored as given and enumerated anew on each scan.
        /// </summary>
        private readonly IEnumerable<INetworkUser> _users;

        /// <summary>
        /// Snapshot from the latest scan; membership tests use the info type's equality, so entries
        /// that compare equal across scans count as unchanged.
        /// </summary>
        private readonly List<INetworkInterfaceInfo> _availableNetworkInterfaces = new List<INetworkInterfaceInfo>();


        #endregion


        #region Constructor


        public NetworkManager(IEnumerable<INetworkUser> users)
        {
            _users = users;
            ExtendedNetworkChange.NetworkAddressChanged += HandleNetworkInterfaceChanged;
        }


        #endregion


        #region Functions


        private void HandleNetworkInterfaceChanged(object sender, EventArgs e)
        {
            ScanAvailableNetworkInterfaces();
        }

        private void ScanAvailableNetworkInterfaces()
        {

            List<INetworkInterfaceInfo> addedNetworkInterfaces = new List<INetworkInterfaceInfo>();
            List<INetworkInterfaceInfo> currentNetworkInterfaces = new List<INetworkInterfaceInfo>();

            // Interfaces of other types, or that are not Up, contribute nothing, so an adapter
            // going down shows up as removed entries.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Ignore invalid sorts
                if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                {
                    continue;
                }

                // Ignore adapters which is down (not connected, ...)
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                #region Get the Network Interface specific, physical andress

                // One interface can carry several IPv4 addresses, and each becomes its own info
                // entry sharing the adapter's MAC, name and description.
                IList<INetworkInterfaceInfo> ipAddressInfo     = GetIPv4Info(networkInterface);
                System.Net.NetworkInformation.PhysicalAddress physicalAddress   = networkInterface.GetPhysicalAddress();

                #endregion

                #region Set all network interface and add to listing


                for (Int32 i = 0; i < ipAddressInfo.Count; ++ i)
                {
                    INetworkInterfaceInfo info = ipAddressInfo[i];

                    for (Int32 j = 0; j < i; ++ j)
                    {
                        INetworkInterfaceInfo remove = ipAddressInfo[j];

                        if (Equals(info.SubnetMask, remove.SubnetMask))
                        {
                            if (SubnetEquals(info.IpAddress, remove.IpAddress, info.SubnetMask))
                            {
                                break;
                            }
                        }
                    }

                    // Set MAC address, network adapter name & description
                    info.MacAddress = physicalAddress;
                    info.Name = networkInterface.Name;
                    info.Description = networkInterface.Description;

                    // An entry found in the previous snapshot counts as current; any other counts
                    // as added.
                    if (_availableNetworkInterfaces.Contains(info))
                    {
                        currentNetworkInterfaces.Add(info);
                    }
                    else
                    {
                        addedNetworkInterfaces.Add(info);
                    }
                }


                #endregion
            }


            List<INetworkInterfaceInfo>  removedNetworkInterfaces = new List<INetworkInterfaceInfo>();

            // Previous entries not seen in this scan are reported as removed.
            foreach (INetworkInterfaceInfo info in _availableNetworkInterfaces)
            {
                if (!currentNetworkInterfaces.Contains(info))
                {
                    removedNetworkInterfaces.Add(info);
                }
            }


            // The snapshot is rebuilt from this scan, current entries first, before any user is
            // notified.
            _availableNetworkInterfaces.Clear();
            _availableNetworkInterfaces.AddRange(currentNetworkInterfaces);
            _availableNetworkInterfaces.AddRange(addedNetworkInterfaces);

            foreach (INetworkUser user in _users)
            {
                if (!Equals(addedNetworkInterfaces, removedNetworkInterfaces))
                {
                    // Users receive the same list instances, and the new snapshot is already
                    // visible through AvailableNetworkInterfaces during the callback.
                    user.AvailableNetworkInterfacesChanged(addedNetworkInterfaces, removedNetworkInterfaces);
                }
            }
        }


        private static IList<INetworkInterfaceInfo> GetIPv4Info(NetworkInterface networkInterface)
        {
            // On Unix and macOS the masks come from UnixIpInfoTools by interface name; Item1 fills
            // the address argument and Item2 the mask argument, matching the argument order used
            // in the other branch.
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX )
            {
                var networks = UnixIpInfoTools.GetIPv4Mask(networkInterface.Name);
                var result = new List<INetworkInterfaceInfo>(networks.Count);
                foreach (var network in networks)
                {
                    result.Add(new NetworkInterfaceInfo(network.Item2, network.Item1, null));
                }

                return result;
            }
            else
            {
                // Only care about IPv4 addresses
                var ipv4Addresses = new List<INetworkInterfaceInfo>();
                // Unicast addresses of other families, such as IPv6, are skipped.
                foreach (UnicastIPAddressInformation ipAddress in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (ipAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipv4Addresses.Add(new NetworkInterfaceInfo(ipAddress.IPv4Mask, ipAddress.Address, null));
                    }
                }

                return ipv4Addresses;
            }
        }


        public bool SubnetEquals(IPAddress ipAddress1, IPAddress ipAddress2, IPAddress mask)
        {
            if (ipAddress1 == null || ipAddress2 == null || mask == null)
            {
                return false;
            }

            if (AddressFamily.InterNetwork != ipAddress1.AddressFamily ||
                AddressFamily.InterNetwork != ipAddress2.AddressFamily ||
                AddressFamily.InterNetwork != mask.AddressFamily)
            {
                return false;
            }
            if (ipAddress1.Equals(ipAddress2))
            {
                return true;
            }
            // IPAddress.Address holds the bytes in network order; both sides are masked the same
            // way, so the comparison does not depend on that byte order.
            return (ipAddress1.Address & mask.Address) == (ipAddress2.Address & mask.Address);
        }


        /// <summary>
        /// Until this runs or an address change fires, the snapshot and AvailableNetworkInterfaces
        /// are empty.
        /// </summary>
        public void Start()
        {
            ScanAvailableNetworkInterfaces();
        }


        #endregion


        #region Properties

        /// <summary>
        /// Wraps the live list rather than copying it, so a reference kept by a caller reflects
        /// later scans.
        /// </summary>
        public IReadOnlyList<INetworkInterfaceInfo> AvailableNetworkInterfaces => new ReadOnlyCollection<INetworkInterfaceInfo>(_availableNetworkInterfaces);

        #endregion


        public void Dispose()
        {
            // Detaching stops rescans and drops the static event's reference to this manager.
            ExtendedNetworkChange.NetworkAddressChanged -= HandleNetworkInterfaceChanged;
        }
    }
}
