/*
 * Declares ENet and eBus protocol enumerations, well-known port numbers, and the IENet2Message
 * contract for preparing, loading and copying messages. Each enum's byte or ushort underlying type
 * fixes its width.
 */
using Torverex.Base.Utils;
using System;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    public enum EBusConnectionState : byte
    {
        Free,
        Unconnected,
        Connecting,
        Config,
        Version,
        Timeout,
        Established,
        New,
        Fail,
        Locked
    }

    /// <summary>
    /// The explicit values are not contiguous; there is a gap between LedSpecial (0x02) and
    /// ConfigOut (0x08).
    /// </summary>
    public enum EBusPnv : byte
    {
        LedState = 0x00,
        ConfigIn = 0x01,
        LedSpecial = 0x02,
        ConfigOut = 0x08,
        Jogs = 0x09,
        KeyPressed = 0x0A,
        KeyReleased = 0x0B,
        Ir = 0x0C,
        Version = 0x0D
    }

    public enum ENetDeviceType : ushort
    {
        None,
        Eve,
        Lucy,
        Terminal,
        MediaEngine,
        Programmer,
        Wysiwyg,
        Capture,
        Butler,
        Nct,
        Eview,
        EconnectIo,
        Dvi2Dmx,
        ConnectEbus,
        ButlerXt,
        Powerline,
        Vmcdmx,
        WallmountTouch,
        EmotionFx,
        DiscoveryService,
        ButlerXt2,
        ButlerS2,
        ButlerProDmx,
        ButlerLce,
        ButlerProEpix,
        Eth2Dali,
        Sympholight,
        GenericServer,
        Ecube,
        DotXlqDataInjector,
        UniversalDataInjector,
        RenderEngine
    }

    public enum ENetRunlevel
    {
        Bootloader,
        Application,
        TestMode
    }

    public interface IENet2Message
    {
        bool GetNextLayer(out ushort layer);

        bool CopyToBuffer(ValueBuffer<byte> buffer);

        IENet2Message LoadDynamicSizeContent(byte[] messageBuffer, int validDataSize);

        /// <summary>
        /// Every parameter has a default, so Prepare() with no arguments uses port 31772, session
        /// 0, and part 0 of 1.
        /// </summary>
        IENet2Message Prepare(ushort listeningPort = 31772, uint sessionNo = 0, ushort partNo = 0, ushort partCount = 1);
    }

    /// <summary>
    /// Two names share 31772, so converting that value to a string yields only one name, while
    /// parsing either name gives the same value.
    /// </summary>
    public enum Ports
    {
        EcuenetStatusPort = 31772,
        EcuenetCommandPort = 31773,
        Enet2ServicePort = 31771,
        Enet2StatusPort = 31772
    }

    /// <summary>
    /// The flags can be combined, so FrameError | Break is 5.
    /// </summary>
    [Flags]
    public enum SerialRxDataFlags : byte
    {
        None = 0,
        FrameError = 1,
        ParityError = 2,
        Break = 4
    }

    /// <summary>
    /// Members without explicit values continue from the previous one: AnalogIo is 3, Relay 4, Dali
    /// 5, DotXlq 0x11, AlDotXsSp 21, AlDotMp 22 and AlDotXsMp 23.
    /// </summary>
    public enum SymplHardwareType : ushort
    {
        None,
        Dmx = 1,
        DmxEpix = 0x0101,
        Serial = 0x0041,
        Ebus = 0x0002,
        AnalogIo,
        Relay,
        Dali,
        Rofl = 0x0010,
        DotXlq,
        DmxPro = 19,
        DmxEpixPro = 0x0113,
        DmxEssential = 0x0213,
        Bridge = 0x0513,
        AlDotSp = 20,
        AlDotXsSp,
        AlDotMp,
        AlDotXsMp
    }
}
