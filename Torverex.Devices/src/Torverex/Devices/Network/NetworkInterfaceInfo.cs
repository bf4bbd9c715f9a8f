/*
 * Holds one IPv4 address of an adapter together with its mask, MAC, name and description, and
 * gives the object value equality over all five fields. NetworkManager relies on this equality
 * when it uses List.Contains to check whether an address seen in a scan was already known.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

using Torverex.Devices.Contracts.Internal.Network;

namespace Torverex.Devices.Network
{
    internal sealed class NetworkInterfaceInfo : INetworkInterfaceInfo, IEquatable<NetworkInterfaceInfo>
    {
        /// <summary>
        /// The MAC defaults to null, and Name and Description start out null; the caller fills them
        /// in after construction.
        /// </summary>
        public NetworkInterfaceInfo(IPAddress subnetMask, IPAddress ipAddress, PhysicalAddress macAddress = null)
        {
            SubnetMask = subnetMask;
            IpAddress = ipAddress;
            MacAddress = macAddress;
        }
        public IPAddress SubnetMask
        {
            get;
            set;
        }

        public IPAddress IpAddress
        {
            get;
            set;
        }

        public PhysicalAddress MacAddress
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Two infos are equal only when all five fields match; a null field equals only another
        /// null field, and the strings are compared ordinally.
        /// </summary>
        public bool Equals(NetworkInterfaceInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(SubnetMask, other.SubnetMask) && Equals(IpAddress, other.IpAddress) && Equals(MacAddress, other.MacAddress) && string.Equals(Name, other.Name) && string.Equals(Description, other.Description);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((NetworkInterfaceInfo)obj);
        }

        /// <summary>
        /// Folds the same five fields as Equals, multiplying by 397 between steps and using 0 for
        /// nulls, so equal infos hash alike. The unchecked block lets the multiplication wrap
        /// instead of throwing. Because every field is settable, the hash changes whenever any
        /// field is set.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (SubnetMask != null ? SubnetMask.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (IpAddress != null ? IpAddress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MacAddress != null ? MacAddress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Goes through object.Equals(left, right), which handles null on either side before it
        /// calls the override.
        /// </summary>
        public static bool operator ==(NetworkInterfaceInfo left, NetworkInterfaceInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(NetworkInterfaceInfo left, NetworkInterfaceInfo right)
        {
            return !Equals(left, right);
        }
    }
}
