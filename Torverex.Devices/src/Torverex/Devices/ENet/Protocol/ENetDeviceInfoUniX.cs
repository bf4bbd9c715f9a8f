namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Device info of a Uni X controller: the common device info followed by its run level. No layer
    /// value of this version names the model, so the parser reads such a datagram as <see
    /// cref="ENetDeviceInfo"/>.
    /// </summary>
    public class ENetDeviceInfoUniX : ENetDeviceInfo
    {
        public ENetDeviceInfoButlerXtRunlevel CurrentRunlevel;
    }
}
