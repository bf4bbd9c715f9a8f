namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Device info of an enhanced Butler XT controller: the common device info followed by its run
    /// level, temperature, fan type and fan speed. No layer value of this version names the model, so
    /// the parser reads such a datagram as <see cref="ENetDeviceInfo"/>.
    /// </summary>
    public class ENetDeviceInfoButlerXtEnhanced : ENetDeviceInfo
    {
        public ENetDeviceInfoButlerXtRunlevel CurrentRunlevel;
        public ENetTemperature Temperature;
        public ENetFanType FanType;
        public uint FanRpm;
    }
}
