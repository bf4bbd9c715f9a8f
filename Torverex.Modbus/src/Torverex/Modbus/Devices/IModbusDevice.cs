using System;
using System.ComponentModel;
using Torverex.Modbus.Devices.Values;

namespace Torverex.Modbus.Devices
{
    /// <summary>
    /// One Modbus device: its values, created from its device configuration, and the events that
    /// report value changes, response states and the frames to send to the device.
    /// </summary>
    public interface IModbusDevice : INotifyPropertyChanged, IDisposable
    {
        Guid Id { get; }

        Guid DeviceConfigId { get; }

        ModbusProtocolType ProtocolType { get; }

        string Name { get; set; }

        /// <summary>
        /// Only an active device polls and sends.
        /// </summary>
        bool IsActive { get; set; }

        IModbusValues ModbusValues { get; }

        event EventHandler<IModbusValueChangedEventArgs> ModbusValueChanged;

        event EventHandler<IModbusValueResponseStateChangedEventArgs> ModbusValueResponseStateChanged;

        /// <summary>
        /// Raised with each frame that is to be sent to the device.
        /// </summary>
        event EventHandler<DataFameEventArgs> SendDataFrameToDevice;

        /// <summary>
        /// Reads again (readValues) and writes again (writeValues) all values.
        /// </summary>
        void ReUpdateAllValues(bool readValues, bool writeValues);

        /// <summary>
        /// Allows or stops polling; when allowed, it starts after delayInMilliseconds.
        /// </summary>
        void SetCanDoValueProcessing(bool canDoValueProcessing, long delayInMilliseconds);
    }
}
