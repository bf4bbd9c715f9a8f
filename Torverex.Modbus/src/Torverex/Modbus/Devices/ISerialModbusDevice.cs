using System;

namespace Torverex.Modbus.Devices
{
    /// <summary>
    /// A device on a serial bus, addressed by its bus id. The frames it receives from the bus are
    /// handed in through <see cref="ReceiveDataFrameFromDevice"/>.
    /// </summary>
    public interface ISerialModbusDevice : IModbusDevice
    {
        byte BusId { get; set; }

        /// <summary>
        /// The serial bus (port) the device hangs on; devices of one bus are polled one at a time.
        /// </summary>
        Guid SerialBusId { get; set; }

        void ReceiveDataFrameFromDevice(byte[] data);
    }
}
