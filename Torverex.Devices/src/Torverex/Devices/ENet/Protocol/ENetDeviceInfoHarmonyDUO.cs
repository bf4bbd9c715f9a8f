namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Device info of a Harmony DUO controller: the common device info followed by its run level, date
    /// and time and the state of its dry contacts. No layer value of this version names the model, so
    /// the parser reads such a datagram as <see cref="ENetDeviceInfo"/>.
    /// </summary>
    public class ENetDeviceInfoHarmonyDUO : ENetDeviceInfo
    {
        public ENetDeviceInfoButlerXtRunlevel CurrentRunlevel;
        public ENetDateTime CurrentDateTime;
        public byte DryContactState;
    }
}
