using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using log4net;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    /// <summary>
    /// A local ENET2 device bound to one port and holding the remote devices it has found.
    /// </summary>
    public interface ILocalENet2Device
    {
        IVersionNo SoftwareVersion { get; }

        IVersionNo HardwareVersion { get; }

        /// <summary>
        /// The last frame that the DMX thread in the controller can write to DMX.
        /// Slow DMX we use the long frame, so wo use this even in the auto switch mode as well.
        /// This is synced with the last frame bit in the DMX data message header.
        /// </summary>
        uint LastSyncedDmxFrameLegacy { get; set; }

        /// <summary>
        /// The last frame that the DMX thread in the controller can write to DMX.
        /// Slow DMX we use the long frame, so wo use this even in the auto switch mode as well.
        /// This is synced with the last frame bit in the DMX data message header.
        /// </summary>
        uint LastSyncedDmxFrameSympl { get; set; }

        ENetDeviceType Type { get; }

        IENetPort Port { get; }

        ILog Log { get; }

        string Name { get; set; }

        /// <summary>
        /// The session ID sent to devices, so they can sent us back their session ID and then we can match on that.
        /// </summary>
        uint SessionPublicKey { get; set; }

        /// <summary>
        /// Kept next to SessionPublicKey; only the public key is documented as being sent to
        /// devices.
        /// </summary>
        uint SessionPrivateKey { get; set; }

        /// <summary>
        /// A mutable list of the remote devices of this local device.
        /// </summary>
        IList<IRemoteENetDevice> Devices { get; }

        event System.EventHandler<ENetPortDiscoveryEventArgs> OnEvent;

        /// <summary>
        /// Overloads for each remote device kind.
        /// </summary>
        void ForceDispose(IRemoteENetDevice device);

        void ForceDispose(IRemoteENet2Device device);

        void ForceDispose(IRemoteENet1Device device);

        /// <summary>
        /// ENET1 devices can be found by MAC or by IP address.
        /// </summary>
        IRemoteENet1Device FindENet1Device(PhysicalAddress mac);

        IRemoteENet1Device FindENet1Device(IPAddress address);

        IRemoteENet2Device FindENet2LegacyDevice(PhysicalAddress mac, ENetDeviceType type);

        /// <summary>
        /// Sympl devices are matched by hardware Guid and hardware type rather than MAC.
        /// </summary>
        IRemoteENet2Device FindENet2SymplDevice(System.Guid hardwareUniqueId, SymplHardwareType symplHardwareType);
    }
}
