using A;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using System.Collections.Generic;

namespace Torverex.Devices.Interfaces.EBus.Topology
{
    /// <summary>
    /// The EBus endpoint system device types.
    /// </summary>
    public static class EBusEndpointTypes
    {
        #region Types

        /// <summary>
        /// The Glasstouch T6 type.
        /// </summary>
        public static readonly ISystemDeviceType TorverexGlasstouchT6 = Create(LFD.K(60749), LFD.K(60778), LFD.K(37620));

        /// <summary>
        /// The Glasstouch T6R type.
        /// </summary>
        public static readonly ISystemDeviceType TorverexGlasstouchT6R = Create(LFD.K(60803), LFD.K(60834), LFD.K(37620));

        /// <summary>
        /// The Glasstouch T12 type.
        /// </summary>
        public static readonly ISystemDeviceType TorverexGlasstouchT12 = Create(LFD.K(60861), LFD.K(60892), LFD.K(37620));

        #endregion

        /// <summary>
        /// The type lookup.
        /// </summary>
        private static readonly List<ISystemDeviceType> supportedTypes = new List<ISystemDeviceType>
        {
            TorverexGlasstouchT6, TorverexGlasstouchT6R, TorverexGlasstouchT12
        };

        /// <summary>
        /// Checks if the provided type is supported.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><see langword="true"/> if <paramref name="type"/> is supported, otherwise <see langword="false"/>.</returns>
        public static bool IsSupportedType(ISystemDeviceType type)
        {
            // Membership is checked against the three static instances, so a separately built type
            // with the same identifier is not supported unless its equality says so.
            return supportedTypes.Contains(type);
        }

        /// <summary>
        /// Maps the raw model byte reported by the bus to a panel type; note that 1 is the T12 and
        /// 2 the T6R, not the order of the fields above. Unknown values return null, which callers
        /// must handle.
        /// </summary>
        public static ISystemDeviceType FindEndpointType(byte rawType)
        {
            switch (rawType)
            {
                case 0: return TorverexGlasstouchT6;
                case 1: return TorverexGlasstouchT12;
                case 2: return TorverexGlasstouchT6R;
                default: return null;
            }
        }
        
        private static ISystemDeviceType Create(string productIdentifier, string name, string deviceIcon)
        {
            var type = new SystemDeviceType(deviceIcon, null, productIdentifier, null, name, false, null, null, 0, null);
            // Every panel type gets the same endpoint bus interface carrying the UID attribute,
            // which AssignSystemDevice later fills in.
            type.CreateBusInterface(EBusEndpointBusInterface.Type, LFD.K(60720), null, new[] { EBusEndpointBusInterface.AttributeUid }, null);

            return type;
        }
    }
}
