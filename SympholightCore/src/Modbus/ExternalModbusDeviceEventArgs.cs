/*
 * Event data that carries one ExternalModbusDevice, handed in at construction and exposed as a
 * readonly field.
 */
using System;

namespace SympholightCore.Modbus
{
    public class ExternalModbusDeviceEventArgs : EventArgs
    {
        #region Fields

        public readonly ExternalModbusDevice ModbusDevice;

        #endregion

        #region Constructors

        public ExternalModbusDeviceEventArgs(ExternalModbusDevice modbusDevice)
        {
            ModbusDevice = modbusDevice;
        }

        #endregion
    }
}
