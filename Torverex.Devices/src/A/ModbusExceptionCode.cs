namespace A
{
    /// <summary>
    /// Modbus exception codes, the first data byte of an exception reply.
    /// </summary>
    internal enum ModbusExceptionCode : byte
    {
        None = 0x00,

        IllegalFunction = 0x01,

        IllegalDataAddress = 0x02,

        IllegalDataValue = 0x03,

        SlaveDeviceFailure = 0x04,

        Acknowledge = 0x05,

        SlaveDeviceBusy = 0x06,

        MemoryParityError = 0x08,

        GatewayPathUnavailable = 0x0A,

        GatewayTargetDeviceFailedToRespond = 0x0B
    }
}
