using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using System.Collections.Generic;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.DMX
{
    /// <summary>
    ///     Represents the properties for a given <see cref="ENet2DmxInterfaceLegacy"/>.
    /// </summary>
    internal sealed class ENet2DeviceArgs
    {
        /// <summary>
        ///     Initializes a new instance of <see cref="ENet2DeviceArgs"/>
        /// </summary>
        public ENet2DeviceArgs()
            : this(true, false, false, false)
        {
        }

        /// <summary>
        ///     Initializes a new instance of <see cref="ENet2DeviceArgs"/>
        /// </summary>
        /// <param name="usesEncryption">True if the device uses DMX encryption, false otherwise.</param>
        /// <param name="isNewEncryption">True if the device uses the new DMX encryption scheme, false otherwise.</param>
        /// <param name="requiresSyncFrame">True if the device reuqires a sync frame, false otherwise.</param>
        /// <param name="supportsEpix">True if the device supports epix, false otherwise.</param>
        public ENet2DeviceArgs(bool usesEncryption, bool isNewEncryption, bool requiresSyncFrame, bool supportsEpix)
        {
            // The parameterless constructor passes encryption on, old scheme, no sync frame and no
            // ePix.
            UsesDmxEncryption = usesEncryption;
            IsNewEncryption = isNewEncryption;
            RequiresSyncFrame = requiresSyncFrame;
            SupportsEpix = supportsEpix;
        }

        /// <summary>
        ///     Gets a value indicating whether or not the given device uses DMX encryption.
        /// </summary>
        public bool UsesDmxEncryption { get; }

        /// <summary>
        ///     Gets a value indicating whether or not the given device uses the newer DMX encryption method.
        /// </summary>
        public bool IsNewEncryption { get; }

        /// <summary>
        ///     Gets a value indicating whether or not the given device requires a sync frame.
        /// </summary>
        public bool RequiresSyncFrame { get; }

        /// <summary>
        ///     Gets a value indicating whether or not the given device supports epix.
        /// </summary>
        public bool SupportsEpix { get; }
    }

    /// <summary>
    ///     A class which maps <see cref="ISystemDeviceType"/>'s to <see cref="ENet2DeviceArgs"/>.
    /// </summary>
    internal static class ENet2DevicePropertyMapping
    {
        /// <summary>
        /// Keyed by device type. A lookup relies on that type's equality.
        /// </summary>
        private static readonly Dictionary<ISystemDeviceType, ENet2DeviceArgs> _devicePropertyMapping;

        static ENet2DevicePropertyMapping()
        {
            _devicePropertyMapping = new Dictionary<ISystemDeviceType, ENet2DeviceArgs>();
            // Both ButlerPro models use the new encryption scheme and need a sync frame. Only the
            // ePix model splits large pixel frames.
            _devicePropertyMapping[LegacyENetControllerTypes.ButlerPro] = new ENet2DeviceArgs(true, true, true, false);
            _devicePropertyMapping[LegacyENetControllerTypes.ButlerProepix] = new ENet2DeviceArgs(true, true, true, true);
        }

        internal static ENet2DeviceArgs GetDeviceProperties(ISystemDeviceType deviceType)
        {
            // Unknown types get a new default instance on every call, never a shared one.
            if (!_devicePropertyMapping.TryGetValue(deviceType, out var args))
            {
                args = new ENet2DeviceArgs();
            }
            return args;
        }
    }
}
