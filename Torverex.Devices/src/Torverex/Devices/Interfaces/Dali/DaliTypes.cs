/*
 * Holds the shared list into which the DALI type classes register their device types, and a
 * predicate that treats a type as DALI when the ballast, OSM input or standard input test accepts
 * it.
 */
using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
    public static class DaliTypes
    {
        #region Instance Attributes

        /// <summary>
        /// A type appears here only after its class's static constructor has run.
        /// </summary>
        public static readonly List<ISystemDeviceType> TypeCollection = new List<ISystemDeviceType>();

        #endregion Instance Attributes

        #region Predicates

        public static bool IsDaliDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device)
        {
            return device != null && IsDaliDeviceType(device.Type);
        }

        public static bool IsDaliDeviceType(ISystemDeviceType deviceType)
        {
            return DaliBallastType.IsDaliBallastDeviceType(deviceType) ||
                DaliOsmInputTypes.IsDaliOsmInputDeviceType(deviceType) ||
                DaliStdInputTypes.IsDaliStdInputDeviceType(deviceType);
        }
        #endregion Predicates
    }
}
