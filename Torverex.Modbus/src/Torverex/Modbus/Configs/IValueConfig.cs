using System.Collections.Generic;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// Settings of one device value: its type, the functions that read and write it, the
    /// registers it occupies and how often it is polled.
    /// </summary>
    public interface IValueConfig
    {
        string Identifier { get; }

        string Unit { get; set; }

        string ScaledUnit { get; set; }

        string Description { get; set; }

        ModbusValueType ValueType { get; }

        ModbusReadFunction ReadFunction { get; }

        ModbusWriteFunction WriteFunction { get; }

        bool IsReadable { get; }

        bool IsWritable { get; }

        /// <summary>
        /// 0 means the value is not polled.
        /// </summary>
        int RefreshTimeInSeconds { get; set; }

        int ResponseTimeoutInMilliseconds { get; }

        double ScaleFactor { get; }

        bool HasScaledValue { get; }

        double GetNotScaledFactor();

        IReadOnlyList<IByteAddressMapping> ByteAddressMappings { get; }

        /// <summary>
        /// Values that are read again, after the given delay, when this value changes.
        /// </summary>
        IReadOnlyList<IValueRefreshTime> RefreshReadValuesOnValueChanged { get; }
    }
}
