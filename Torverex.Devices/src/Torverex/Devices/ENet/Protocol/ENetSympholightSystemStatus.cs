namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// The values in the 0x1X range all belong to update phases, from 0x10 to 0x13.
    /// </summary>
    public enum ENetSympholightSystemStatus
    {
        Normal = 0x00,
        HotSpare = 0x01,
        UpdateInit = 0x10,
        UpdateRequestedCountingDown = 0x11,
        UpdateRequired = 0x12,
        UpdateInProgress= 0x13,

        /// <summary>
        /// Named by the web UI's instances list; the code gives no value, so this one collides with none.
        /// </summary>
        Failed = 0xFF
    }
}
