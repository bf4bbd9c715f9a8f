/*
 * Translates between system device types and ENet protocol device types in both directions. The
 * static constructor fills three dictionaries once before first use, and every method here only
 * reads them. Forward lookups go through the ENET v1 or v2 map by key. Reverse lookups scan the
 * values linearly. Because many Sympl node types share the Ecube value, an Ecube is turned back
 * into a system type through the hardware-type map instead.
 */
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
        /// Several keys map to Ecube (the Sympl nodes), so the reverse lookup by ENetDeviceType is ambiguous for
        /// it.
        /// </summary>
        private static readonly Dictionary<ISystemDeviceType, ENetDeviceType> ENet2Map =
            new Dictionary<ISystemDeviceType, ENetDeviceType>();

        /// <summary>
        /// Distinguishes Ecube (Sympl node) variants by hardware type; every system type here must also
        /// appear in ENet2Map.
        /// </summary>
        private static readonly Dictionary<SymplHardwareType, ISystemDeviceType> ENet2TypeMap =
            new Dictionary<SymplHardwareType, ISystemDeviceType>();
        #endregion

        #region Type Constructor

        /// <summary>
        /// Runs once, before the first member of the class is used. Entries use indexer assignment,
        /// so a key listed twice would keep its last value instead of throwing.
        /// </summary>
        static ENetDeviceTypeMappings()
        {
            // ENET v1
            Map[LegacyENetControllerTypes.ButlerClassic] = ENetDeviceType.Butler;

            // ENET v2
            ENet2Map[LegacyENetControllerTypes.ButlerXt] = ENetDeviceType.ButlerXt;
            ENet2Map[LegacyENetControllerTypes.ButlerXt2] = ENetDeviceType.ButlerXt2;
            ENet2Map[LegacyENetControllerTypes.ButlerS2] = ENetDeviceType.ButlerS2;
            ENet2Map[LegacyENetControllerTypes.ButlerPro] = ENetDeviceType.ButlerProDmx;
            ENet2Map[LegacyENetControllerTypes.ButlerProepix] = ENetDeviceType.ButlerProEpix;
            ENet2Map[LegacyENetControllerTypes.Eth2Dali] = ENetDeviceType.Eth2Dali;

            // Each of these keys makes FindENet2Type return Ecube, so the ENet type alone cannot
            // tell these node types apart.
            ENet2Map[SymplNodeTypes.SymplDmx] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplEpix] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplInput] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplRelay] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplEBus] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplSerial] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplDali] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.DotXlq] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.AlDot_SP] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.AlDot_MP] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.AlDotXS_SP] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.AlDotXS_MP] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplProDmx] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplProEpix] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplEssential] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplEssential2] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplPureSalesSample] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplPure] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplBridge] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplFastDmx] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.SymplPixel] = ENetDeviceType.Ecube;
            ENet2Map[SymplNodeTypes.PixelDistributorPro8] = ENetDeviceType.Ecube;

            // Each hardware type maps to a different node type, so the reverse scan in
            // FindSymplHardwareType can match at most one key.
            ENet2TypeMap[SymplHardwareType.Dmx] = SymplNodeTypes.SymplDmx;
            ENet2TypeMap[SymplHardwareType.DmxEpix] = SymplNodeTypes.SymplEpix;
            ENet2TypeMap[SymplHardwareType.AnalogIo] = SymplNodeTypes.SymplInput;
            ENet2TypeMap[SymplHardwareType.Relay] = SymplNodeTypes.SymplRelay;
            ENet2TypeMap[SymplHardwareType.Ebus] = SymplNodeTypes.SymplEBus;
            ENet2TypeMap[SymplHardwareType.Serial] = SymplNodeTypes.SymplSerial;
            ENet2TypeMap[SymplHardwareType.Dali] = SymplNodeTypes.SymplDali;
            ENet2TypeMap[SymplHardwareType.DotXlq] = SymplNodeTypes.DotXlq;
            ENet2TypeMap[SymplHardwareType.AlDotSp] = SymplNodeTypes.AlDot_SP;
            ENet2TypeMap[SymplHardwareType.AlDotMp] = SymplNodeTypes.AlDot_MP;
            ENet2TypeMap[SymplHardwareType.AlDotXsMp] = SymplNodeTypes.AlDotXS_MP;
            ENet2TypeMap[SymplHardwareType.AlDotXsSp] = SymplNodeTypes.AlDotXS_SP;
            ENet2TypeMap[SymplHardwareType.DmxPro] = SymplNodeTypes.SymplProDmx;
            ENet2TypeMap[SymplHardwareType.DmxEpixPro] = SymplNodeTypes.SymplProEpix;
            ENet2TypeMap[SymplHardwareType.DmxEssential] = SymplNodeTypes.SymplEssential;
            ENet2TypeMap[SymplHardwareType.DmxPureSalesSample] = SymplNodeTypes.SymplPureSalesSample;
            ENet2TypeMap[SymplHardwareType.DmxPure] = SymplNodeTypes.SymplPure;
            ENet2TypeMap[SymplHardwareType.DmxEssential2] = SymplNodeTypes.SymplEssential2;
            ENet2TypeMap[SymplHardwareType.Bridge] = SymplNodeTypes.SymplBridge;
            ENet2TypeMap[SymplHardwareType.FastDmx] = SymplNodeTypes.SymplFastDmx;
            ENet2TypeMap[SymplHardwareType.Pixel] = SymplNodeTypes.SymplPixel;
            ENet2TypeMap[SymplHardwareType.PixelDistributorPro8] = SymplNodeTypes.PixelDistributorPro8;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only ButlerClassic resolves here, to Butler. Every other type, including the v2
        /// controllers and Sympl nodes, yields None.
        /// </summary>
        public static ENetDeviceType FindENet1Type(ISystemDeviceType deviceType)
        {
            return Find(Map, deviceType);
        }

        /// <summary>
        /// Example: ButlerPro gives ButlerProDmx and SymplPixel gives Ecube, while ButlerClassic,
        /// which exists only in the v1 map, gives None.
        /// </summary>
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
            // Values are compared with == on an interface type, which is reference equality, so
            // only the same instance that was stored in the map matches.
            foreach (var mapping in ENet2TypeMap)
            {
                if (mapping.Value == deviceType)
                {
                    return mapping.Key;
                }
            }

            // Reached for any type absent from the hardware-type map, for example ButlerXt or
            // ButlerClassic.
            return SymplHardwareType.None;
        }

        /// <summary>
        /// Ecube needs the hardware type to be resolved; others are searched in v1 first, then
        /// v2, returning the first match or null when unmapped.
        /// </summary>
        public static ISystemDeviceType FindSystemDeviceType(ENetDeviceType deviceType,
            SymplHardwareType symplHardwareType)
        {
            // Ecube must be handled before the scans below, because the first of the 22 Ecube
            // entries in ENet2Map would otherwise be returned whatever the hardware type.
            if (deviceType == ENetDeviceType.Ecube)
            {
                // Example: (Ecube, Relay) gives SymplRelay. A hardware type with no entry here,
                // such as None, gives null.
                if (ENet2TypeMap.TryGetValue(symplHardwareType, out var systemDeviceType))
                {
                    return systemDeviceType;
                }

                return null;
            }

            // The v1 map is searched first, so if an ENet type ever appeared in both maps the v1
            // key would win.
            foreach (var mapping in Map)
            {
                if (mapping.Value == deviceType)
                {
                    return mapping.Key;
                }
            }

            // Example: Eth2Dali gives the Eth2Dali legacy controller type, and ButlerProDmx gives
            // ButlerPro.
            foreach (var mapping in ENet2Map)
            {
                if (mapping.Value == deviceType)
                {
                    return mapping.Key;
                }
            }

            // Reached for None and for any ENet type that appears in neither map.
            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Unmapped types yield Invalid instead of throwing.
        /// </summary>
        private static ENetDeviceType Find(Dictionary<ISystemDeviceType, ENetDeviceType> map, ISystemDeviceType deviceType)
        {
            // TryGetValue throws ArgumentNullException for a null key, so a null deviceType is not
            // mapped to None.
            if (!map.TryGetValue(deviceType, out var type))
            {
                // TryGetValue has already set type to its default when the key is missing, so None
                // is assigned explicitly rather than relying on that default.
                type = ENetDeviceType.None;
            }

            return type;
        }
        #endregion
    }
}
