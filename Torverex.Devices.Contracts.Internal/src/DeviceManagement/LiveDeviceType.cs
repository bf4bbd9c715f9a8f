namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    /// <summary>
    /// Ordinal values follow declaration order, so inserting a member shifts the numbers of all
    /// later members.
    /// </summary>
    public enum LiveDeviceType
    {
        ENet1,
        ENet2Legacy,
        ENet2Sympl,
        Sympholight,
        Lce,
        SerialPort,
        UdpConnection,
        ModbusConnection,
        EBusEndpoint,
        DaliDevice,
        RdmEndpoint,
        Lightify,
        SymplTraceController,
        SymplTraceSensor,
        /// <summary>
        /// A subcart endpoint which works via RenderEngineControl to give projector access to subcarts engine.
        /// </summary>
        SympholightRenderEngine,
        ArtNetDevice,
        VideoInput,
        SerialModbus
    }
}
