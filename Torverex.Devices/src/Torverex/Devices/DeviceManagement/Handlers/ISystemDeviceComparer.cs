/*
 * An equality comparer that treats two system devices as equal when their ID values are equal, so
 * dictionaries built with it are keyed by device ID.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
namespace Torverex.Devices.DeviceManagement.Handlers
{
    using System.Collections.Generic;

    using Torverex.Devices.Configuration;

    /// <summary>
    /// Compares system devices by their identifier.
    /// </summary>
    internal sealed class ISystemDeviceComparer : IEqualityComparer<ISystemDevice>
    {
        public ISystemDeviceComparer()
        {
        }

        public bool Equals(ISystemDevice x, ISystemDevice y)
        {
            // This returns false if either argument is null, including when both are.
            if (x != null && y != null)
            {
                return x.ID.Equals(y.ID);
            }

            return false;
        }

        public int GetHashCode(ISystemDevice obj)
        {
            // obj must not be null, because its ID is read directly.
            return obj.ID.GetHashCode();
        }
    }
}
