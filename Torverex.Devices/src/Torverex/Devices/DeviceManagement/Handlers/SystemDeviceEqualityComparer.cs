/*
 * Treats system devices as equal when their IDs are equal; a null on either side, including two
 * nulls, makes Equals return false.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.DeviceManagement.Handlers
{
    internal sealed class SystemDeviceEqualityComparer : IEqualityComparer<ISystemDevice>
    {
        public bool Equals(ISystemDevice x, ISystemDevice y)
        {
            if (x != null && y != null)
            {
                return x.ID.Equals(y.ID);
            }

            return false;
        }

        /// <summary>
        /// Hashes only the ID, so devices that Equals matches also hash alike.
        /// </summary>
        public int GetHashCode(ISystemDevice obj)
        {
            return obj.ID.GetHashCode();
        }
    }
}
