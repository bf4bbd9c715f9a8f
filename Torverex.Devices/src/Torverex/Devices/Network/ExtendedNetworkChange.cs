/*
 * Raises one address-changed event for subscribers on any platform. Under PlatformID.Unix it takes
 * a snapshot of the IPv4 addresses of Ethernet and Wi-Fi adapters that are up. A background thread
 * then reads them again every 10 seconds and raises the event when any keyed address appears,
 * disappears or changes. On other platforms it forwards NetworkChange.NetworkAddressChanged
 * instead. Shared state is the handler delegate, which the event accessors update without locks,
 * and the snapshot dictionary, which only the polling thread replaces after the static constructor
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

using Torverex.Base.Net;

namespace Torverex.Devices.Network
{
    /// <summary>
    /// Helper class to extend the functonality of <see cref="NetworkChange"/> by detecting additional changes coming from using SSH, for example.
    /// </summary>
    public static class ExtendedNetworkChange
    {
        /// <summary>
        /// Latest snapshot, keyed by adapter name plus "_" plus address index and holding that IPv4
        /// address; each new poll is compared against it.
        /// </summary>
        private static Dictionary<string, IPAddress> currentNetAdapters;
        /// <summary>
        /// Backing delegate for the event; each raise reads it once, so a concurrent unsubscribe
        /// cannot turn it null between the check and the call.
        /// </summary>
        private static NetworkAddressChangedEventHandler networkAddressChanged;

        public static event NetworkAddressChangedEventHandler NetworkAddressChanged
        {
            add
            {
                // Lock-free subscribe: combine the handler into the value just read and publish
                // the result only if the field still holds that value; if another thread swapped
                // the field first, CompareExchange returns the newer value, which differs from
                // compareValue, so the loop retries with it.
                var initialValue = networkAddressChanged;
                NetworkAddressChangedEventHandler compareValue;
                do
                {
                    compareValue = initialValue;
                    var combinedValue = (NetworkAddressChangedEventHandler)Delegate.Combine(compareValue, value);
                    initialValue = Interlocked.CompareExchange(ref networkAddressChanged, combinedValue, compareValue);
                }
                while (initialValue != compareValue);
            }
            remove
            {
                // Same retry loop as add, but using Delegate.Remove; removing a handler that was
                // never added leaves the delegate as it is.
                var initialValue = networkAddressChanged;
                NetworkAddressChangedEventHandler compareValue;
                do
                {
                    compareValue = initialValue;
                    var combinedValue = (NetworkAddressChangedEventHandler)Delegate.Remove(compareValue, value);
                    initialValue = Interlocked.CompareExchange(ref networkAddressChanged, combinedValue, compareValue);
                }
                while (initialValue != compareValue);
            }
        }

        /// <summary>
        /// Runs once, before the type is first used (for example the first subscription), so the
        /// platform choice is made a single time.
        /// </summary>
        static ExtendedNetworkChange()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The snapshot must exist before the thread starts, because the thread's first
                // poll compares against it.
                currentNetAdapters = GetNetworkAdapterInfo();

                // Background thread, so the endless polling loop does not keep the process alive.
                new Thread(CheckUnixNetworkChanged)
                {
                    Name = "ExtendedNetworkChange Thread 10 sec ping for IP changes",
                    IsBackground = true
                }.Start();
            }
            else
            {
                // Any platform other than PlatformID.Unix relies on OS notifications, so no
                // polling thread is started there.
                NetworkChange.NetworkAddressChanged += RaiseNetworkAddressChanged;
            }
        }

        private static void RaiseNetworkAddressChanged(object sender, EventArgs e)
        {
            networkAddressChanged?.Invoke(sender, e);
        }

        private static void CheckUnixNetworkChanged()
        {
            while (true)
            {
                // The sleep comes before the comparison, so a change is reported at the earliest
                // about 10 seconds after it happens.
                Thread.Sleep(10000);
                var newAdapterInfos = GetNetworkAdapterInfo();

                var raiseEvent = false;
                foreach (var newAdapterInfo in newAdapterInfos)
                {
                    if (!currentNetAdapters.TryGetValue(newAdapterInfo.Key, out var oldAdapter) || !Equals(oldAdapter, newAdapterInfo.Value))
                        raiseEvent = true;
                }

                // Second pass, run only when the first found nothing, catches keys that vanished,
                // such as an adapter going down.
                if (!raiseEvent)
                {
                    foreach (var oldAdapterInfo in currentNetAdapters)
                    {
                        if (!newAdapterInfos.TryGetValue(oldAdapterInfo.Key, out var newAdapter) || !Equals(newAdapter, oldAdapterInfo.Value))
                            raiseEvent = true;
                    }
                }

                // Replaced on every poll, so each comparison is against the previous poll rather
                // than the startup state.
                currentNetAdapters = newAdapterInfos;

                if (raiseEvent)
                {
                    // Sender is null on this path, unlike the forwarded OS event, and handlers run
                    // synchronously on the polling thread.
                    networkAddressChanged?.Invoke(null, EventArgs.Empty);
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// Each IPv4 address that UnixIpInfoTools reports for an adapter gets its own key, so an
        /// adapter with two addresses yields "eth0_0" and "eth0_1". Only Item1 is stored
        /// (NetworkManager passes Item1 as the address), so a change in the mask alone is not seen
        /// here.
        /// </summary>
        private static Dictionary<string, IPAddress> GetNetworkAdapterInfo()
        {
            var currentNetAdapters = new Dictionary<string, IPAddress>();

            foreach (var netAdapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if ((netAdapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet || netAdapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                {
                    if (netAdapter.OperationalStatus == OperationalStatus.Up)
                    {
                        var addrInfos = UnixIpInfoTools.GetIPv4Mask(netAdapter.Name);

                        for (var i = 0; i < addrInfos.Count; i++)
                        {
                            currentNetAdapters.Add(string.Format("{0}_{1}", netAdapter.Name, i), addrInfos[i].Item1);
                        }
                    }
                }
            }

            return currentNetAdapters;
        }
    }
}
