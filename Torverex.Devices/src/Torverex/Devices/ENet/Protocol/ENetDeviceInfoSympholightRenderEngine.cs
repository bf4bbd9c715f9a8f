using System.Runtime.InteropServices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.TypeDefinitions;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Device info of a render engine instance: the common device info followed by the engine's
    /// instance identifier. Local devices route it by the sender's MAC address, as they route
    /// every device info that is no Sympholight or ECube info.
    /// </summary>
    public class ENetDeviceInfoSympholightRenderEngine : ENetDeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Torverex.Contracts.Internal.TypeDefinitions.EngineInstanceId.IdentifierLength)]
        public string EngineIdentifier;

        public ENetDeviceInfoSympholightRenderEngine()
        {
            MessageLayer2 = MessageLayer2DeviceInfo.RenderEngine;
        }

        /// <summary>
        /// The engine's instance id; an empty identifier gives <see cref="Torverex.Contracts.Internal.TypeDefinitions.EngineInstanceId.Empty"/>.
        /// </summary>
        public IEngineInstanceId EngineInstanceId =>
            string.IsNullOrEmpty(EngineIdentifier)
                ? Torverex.Contracts.Internal.TypeDefinitions.EngineInstanceId.Empty
                : new EngineInstanceId(EngineIdentifier);
    }
}
