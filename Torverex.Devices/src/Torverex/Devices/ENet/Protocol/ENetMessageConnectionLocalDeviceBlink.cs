namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Blink request sent by the local device; the fields of <see cref="ENetConnectionBlink"/>.
    /// </summary>
    public class ENetMessageConnectionLocalDeviceBlink : ENetConnectionBlink
    {
    }
}
