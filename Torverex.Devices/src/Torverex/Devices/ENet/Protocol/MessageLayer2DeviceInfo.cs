/*
 * None is 0 and WhoIsThere is 0x0001. Codes 0x0002 to 0x0016 each name one device family or
 * service, with no gaps. Sympholight and RenderEngine are written without leading zeros but
 * continue the same sequence as 0x15 and 0x16.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum MessageLayer2DeviceInfo : ushort
    {
        None = 0x0000,
        WhoIsThere = 0x0001,
        Butler = 0x0002,
        EConnect = 0x0003,
        Nct = 0x0004,
        Dvi2Dmx = 0x0005,
        ConnectEbus = 0x0006,
        ButlerXt = 0x0007,
        TorverexBroadcast = 0x0008,
        Powerline = 0x0009,
        VmcDmx = 0x000a,
        WallmountTouch = 0x000b,
        EmotionFx = 0x000c,
        DiscoveryService = 0x000d,
        ButlerXt2 = 0x000e,
        ButlerS2 = 0x000f,
        ButlerPro = 0x0010,
        ButlerLce = 0x0011,
        ButlerProEpix = 0x0012,
        Eth2Dali = 0x0013,
        Ecube = 0x0014,
        Sympholight = 0x15,
        RenderEngine = 0x16,
    }
}
