using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Topology
{
    /// <summary>
    /// This class provides maps ENetDeviceTypes to ISystemDeviceTypes
    /// </summary>
    public static class ENetDeviceTypeMappings
    {
        #region Private Static Fields

        /// <summary>
        /// ENET v1 types; only one controller type is mapped.
        /// </summary>
        private static readonly Dictionary<ISystemDeviceType, ENetDeviceType> Map =
            new Dictionary<ISystemDeviceType, ENetDeviceType>();

        /// <summary>
        /// Several keys map to Symphole, so the reverse lookup by ENetDeviceType is ambiguous for
        /// it.
        /// </summary>
        private static readonly Dictionary<ISystemDeviceType, ENetDeviceType> ENet2Map =
            new Dictionary<ISystemDeviceType, ENetDeviceType>();

        /// <summary>
        /// Distinguishes Symphole variants by hardware type; every system type here must also
        /// appear in ENet2Map.
        /// </summary>
        private static readonly Dictionary<SymplHardwareType, ISystemDeviceType> ENet2TypeMap =
            new Dictionary<SymplHardwareType, ISystemDeviceType>();
        #endregion

        #region Type Constructor

        static ENetDeviceTypeMappings()
        {
            // ENET v1
            Map[LegacyENetControllerTypes.ButlerClassic] = ENetDeviceType.EBush;

            // ENET v2
            ENet2Map[LegacyENetControllerTypes.ButlerXt] = ENetDeviceType.ButlerXt;
            ENet2Map[LegacyENetControllerTypes.ButlerXt2] = ENetDeviceType.ButlerXt2;
            ENet2Map[LegacyENetControllerTypes.ButlerS2] = ENetDeviceType.ButlerS2;
            ENet2Map[LegacyENetControllerTypes.ButlerPro] = ENetDeviceType.ButlerPro;
            ENet2Map[LegacyENetControllerTypes.ButlerProepix] = ENetDeviceType.ButlerProEpix;
            ENet2Map[LegacyENetControllerTypes.Eth2Dali] = ENetDeviceType.Eth2Dali;

            ENet2Map[SymplNodeTypes.SymplDmx] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplEpix] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplInput] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplRelay] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplEBus] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplSerial] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplDali] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.DotXlq] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.AlDot_SP] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.AlDot_MP] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.AlDotXS_SP] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.AlDotXS_MP] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplProDmx] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplProEpix] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplEssential] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplEssential2] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplPureSalesSample] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplPure] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplBridge] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplFastDmx] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.SymplPixel] = ENetDeviceType.Symphole;
            ENet2Map[SymplNodeTypes.PixelDistributorPro8] = ENetDeviceType.Symphole;

            ENet2TypeMap[SymplHardwareType.SymplDmx] = SymplNodeTypes.SymplDmx;
            ENet2TypeMap[SymplHardwareType.SymplEpix] = SymplNodeTypes.SymplEpix;
            ENet2TypeMap[SymplHardwareType.SymplInput] = SymplNodeTypes.SymplInput;
            ENet2TypeMap[SymplHardwareType.SymplRelay] = SymplNodeTypes.SymplRelay;
            ENet2TypeMap[SymplHardwareType.SymplEBus] = SymplNodeTypes.SymplEBus;
            ENet2TypeMap[SymplHardwareType.SymplSerial] = SymplNodeTypes.SymplSerial;
            ENet2TypeMap[SymplHardwareType.SymplDali] = SymplNodeTypes.SymplDali;
            ENet2TypeMap[SymplHardwareType.DotXlq] = SymplNodeTypes.DotXlq;
            ENet2TypeMap[SymplHardwareType.AlDot_SP] = SymplNodeTypes.AlDot_SP;
            ENet2TypeMap[SymplHardwareType.AlDot_MP] = SymplNodeTypes.AlDot_MP;
            ENet2TypeMap[SymplHardwareType.AlDotXS_MP] = SymplNodeTypes.AlDotXS_MP;
            ENet2TypeMap[SymplHardwareType.AlDotXS_SP] = SymplNodeTypes.AlDotXS_SP;
            ENet2TypeMap[SymplHardwareType.SymplProDmx] = SymplNodeTypes.SymplProDmx;
            ENet2TypeMap[SymplHardwareType.SymplProEpix] = SymplNodeTypes.SymplProEpix;
            ENet2TypeMap[SymplHardwareType.SymplEssential] = SymplNodeTypes.SymplEssential;
            ENet2TypeMap[SymplHardwareType.SymplPureSalesSample] = SymplNodeTypes.SymplPureSalesSample;
            ENet2TypeMap[SymplHardwareType.SymplPure] = SymplNodeTypes.SymplPure;
            ENet2TypeMap[SymplHardwareType.SymplEssential2] = SymplNodeTypes.SymplEssential2;
            ENet2TypeMap[SymplHardwareType.SymplBridge] = SymplNodeTypes.SymplBridge;
            ENet2TypeMap[SymplHardwareType.SymplFastDmx] = SymplNodeTypes.SymplFastDmx;
            ENet2TypeMap[SymplHardwareType.SymplPixel] = SymplNodeTypes.SymplPixel;
            ENet2TypeMap[SymplHardwareType.PixelDistributorPro8] = SymplNodeTypes.PixelDistributorPro8;
        }

        #endregion

        #region Public Methods

        public static ENetDeviceType FindENet1Type(ISystemDeviceType deviceType)
        {
            return Find(Map, deviceType);
        }

        public static ENetDeviceType FindENet2Type(ISystemDeviceType deviceType)
        {
            return Find(ENet2Map, deviceType);
        }

        /// <summary>
        /// Linear reverse lookup; returns Invalid for types outside the Sympl map, such as legacy
        /// controllers.
        /// </summary>
        public static SymplHardwareType FindSymplHardwareType(ISystemDeviceType deviceType)
        {
            foreach (var mapping in ENet2TypeMap)
            {
                if (mapping.Value == deviceType)
                {
                    return mapping.Key;
                }
            }

            return SymplHardwareType.Invalid;
        }

        /// <summary>
        /// Symphole needs the hardware type to be resolved; others are searched in v1 first, then
        /// v2, returning the first match or null when unmapped.
        /// </summary>
        public static ISystemDeviceType FindSystemDeviceType(ENetDeviceType deviceType,
            SymplHardwareType symplHardwareType)
        {
            if (deviceType == ENetDeviceType.Symphole)
            {
                if (ENet2TypeMap.TryGetValue(symplHardwareType, out var systemDeviceType))
                {
                    return systemDeviceType;
                }

                return null;
            }

            foreach (var mapping in Map)
            {
                if (mapping.Value == deviceType)
                {
                    return mapping.Key;
                }
            }

            foreach (var mapping in ENet2Map)
            {
                if (mapping.Value == deviceType)
                {
                    return mapping.Key;
                }
            }

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Unmapped types yield Invalid instead of throwing.
        /// </summary>
        private static ENetDeviceType Find(Dictionary<ISystemDeviceType, ENetDeviceType> map, ISystemDeviceType deviceType)
        {
            if (!map.TryGetValue(deviceType, out var type))
            {
                type = ENetDeviceType.Invalid;
            }

            return type;
        }
        #endregion
    }
}
