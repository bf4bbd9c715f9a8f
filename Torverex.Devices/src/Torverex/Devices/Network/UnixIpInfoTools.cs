using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Torverex.Devices.Network
{
    /// <summary>
    /// IPv4 address information of a network adapter on Unix systems, where one adapter may carry
    /// several IPv4 addresses.
    /// </summary>
    internal static class UnixIpInfoTools
    {
        /// <summary>
        /// Returns address (Item1) and subnet mask (Item2) of every IPv4 address of the adapter;
        /// an unknown adapter gives an empty list.
        /// </summary>
        public static IList<Tuple<IPAddress, IPAddress>> GetIPv4Mask(string adapterName)
        {
            var result = new List<Tuple<IPAddress, IPAddress>>();
            var adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == adapterName);
            if (adapter == null)
                return result;

            foreach (var info in adapter.GetIPProperties().UnicastAddresses)
            {
                if (info.Address.AddressFamily != AddressFamily.InterNetwork)
                    continue;

                var mask = info.IPv4Mask;
                // Some platforms report no mask; the prefix length gives it then.
                if (mask == null || mask.Equals(IPAddress.Any))
                {
                    uint bits = info.PrefixLength <= 0 ? 0 : uint.MaxValue << (32 - Math.Min(32, info.PrefixLength));
                    mask = new IPAddress(new[] { (byte)(bits >> 24), (byte)(bits >> 16), (byte)(bits >> 8), (byte)bits });
                }
                result.Add(Tuple.Create(info.Address, mask));
            }
            return result;
        }
    }
}
