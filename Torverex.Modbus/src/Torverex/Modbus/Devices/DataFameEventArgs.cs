using System;

namespace Torverex.Modbus.Devices
{
    public class DataFameEventArgs : EventArgs
    {
        /// <summary>
        /// Data Bytes without Addr, Func and CRC.
        /// </summary>
        public readonly byte[] DataFrameBytes;

        /// <summary>
        /// Copies the data so that later writes to the caller's buffer do not reach handlers. A
        /// null array throws.
        /// </summary>
        public DataFameEventArgs(byte[] data)
        {
            this.DataFrameBytes = new byte[data.Length];
            Array.Copy(data, DataFrameBytes, data.Length);
        }
    }
}
