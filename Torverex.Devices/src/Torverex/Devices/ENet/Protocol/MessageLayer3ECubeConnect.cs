namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Contiguous codes from 0x0001 (Request) to 0x0009 (Signal), with None at 0.
    /// </summary>
    public enum MessageLayer3ECubeConnect : ushort
    {
        None = 0x0000,
        Request = 0x0001,
        Acknowledge = 0x0002,
        Establish = 0x0003,
        Refresh = 0x0004,
        Disconnect = 0x0005,
        Subscribe = 0x0006,
        Show = 0x0007,
        Select = 0x0008,
        Signal = 0x0009
    }
}
