using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Device info of a Sympl Pro controller (DMX Pro, DMX ePix Pro): the ECube device info of the
    /// pro hardware types.
    /// </summary>
    public class ENetDeviceInfoSymplPro : ENetDeviceInfoECube
    {
        internal static bool IsProHardware(SymplHardwareType hardwareType)
        {
            return hardwareType == SymplHardwareType.DmxPro || hardwareType == SymplHardwareType.DmxEpixPro;
        }
    }
}
