namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Id of the event group an event subscription asks for, sent as a 16-bit value. The ids are
    /// the controller's; no caller names one.
    /// </summary>
    public enum ENetSubscriptionId : ushort
    {
    }
}
