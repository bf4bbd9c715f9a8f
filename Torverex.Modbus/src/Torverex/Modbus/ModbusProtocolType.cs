namespace Torverex.Modbus
{
    /// <summary>
    /// How a device is reached.
    /// </summary>
    public enum ModbusProtocolType
    {
        /// <summary>
        /// RTU framing (bus address and CRC16) on a serial RS-485 bus.
        /// </summary>
        ModbusRtu = 0,

        /// <summary>
        /// Modbus TCP: the plain PDU without bus address and CRC.
        /// </summary>
        ModbusTcp = 1,

        /// <summary>
        /// A serial device driven through an external RS-485 port; same framing as ModbusRtu.
        /// </summary>
        SymlRs485 = ModbusRtu,

        /// <summary>
        /// A device that gets its serial interface from outside; same framing as ModbusRtu.
        /// </summary>
        Client = ModbusRtu
    }
}
