/*
 * Treats devices as equal by their ID alone, so two device objects with the same ID count as
 * equal, for example as keys in a set or dictionary.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using System;
using System.Collections.Generic;

namespace Torverex.Devices.Configuration;

/// <summary>
/// Сравнивает системные устройства.
/// </summary>
internal sealed class SystemDeviceComparer : IEqualityComparer<ISystemDevice>
{
    #region IEqualityComparer<ISystemDevice> Members

    public bool Equals(ISystemDevice x, ISystemDevice y)
    {
        // Any null argument gives false, including two nulls.
        if (x == null)
        {
            return false;
        }

        if (y == null)
        {
            return false;
        }

        return x.ID.Equals(y.ID);
    }

    public int GetHashCode(ISystemDevice obj)
    {
        return obj.ID.GetHashCode();
    }
    #endregion
}
