/*
 * Abstract base for serial interfaces that keeps the system device and live device given at
 * construction, while derived classes supply the actual sending and configuration logic.
 * SendString turns text into bytes and hands them to the derived SendData. Derived classes report
 * incoming data through OnSerialDataReceived, which raises DataReceived.
 */
using System;
using System.Runtime.CompilerServices;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Data;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;

namespace Torverex.Devices.Interfaces.Serial
{
    abstract class SerialRs485InterfaceBase : ISerialInterface
    {
        private readonly ISystemDevice _systemDevice;
        private readonly ILiveDevice _liveDevice;

        /// <summary>
        /// SendString calls this with only port and buffer, so it always uses the defaults: zero
        /// receive timeout, zero watermark and 100 queue items.
        /// </summary>
        public abstract bool SendData(int port, byte[] buffer, uint receiveTimeoutMs = 0, uint receiveWatermark = 0, uint maxQueueItems = 100);
        public abstract void UpdateWithAttributeAccessor(IAttributeAccessorBase accessor);

        protected SerialRs485InterfaceBase(ISystemDevice systemDevice, ILiveDevice liveDevice)
        {
            _systemDevice = systemDevice;
            _liveDevice = liveDevice;
        }

        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        public ISystemDevice Device => _systemDevice;

        /// <summary>
        /// SerialInterfaceRepository.OnInterfaceRemoved passes this to the devices manager to
        /// remove the live device.
        /// </summary>
        public ILiveDevice LiveInterface => _liveDevice;

        /// <summary>
        /// Send data over the serial interface
        /// </summary>
        /// <param name="port"></param>
        /// <param name="stringToSend"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public bool SendString(int port, string stringToSend, StringEncoding encoding)
        {
            // 1. Convert string into byte array
            var dataToSend = BinUtils.StringToBin(stringToSend, encoding);
            // A null result is treated as text that does not fit the encoding, and falls through
            // to the exception below.
            if (dataToSend != null)
            {
                return SendData(port, dataToSend);
            }

            throw new FormatException("The data '" + stringToSend + "' does not match the specified encoding.");
        }

        protected virtual void OnSerialDataReceived(SerialDataReceivedEventArgs e)
        {
            // With no subscribers, nothing is raised.
            DataReceived?.Invoke(this, e);
        }
    }
}
