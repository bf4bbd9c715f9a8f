/*
 * Represents one RDM root device by manufacturer id, device id and sub-device index, fixed at
 * construction in a private RdmDeviceId. That id is the key for every model query. Controller id,
 * port index, sub-device indices and properties are fetched from the runtime model accessor on
 * each read and never cached. Send resolves controller and port at call time, builds the sender id
 * from them, and schedules the command through the RDM accessor.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
	internal sealed class RdmRootDevice : IRdmRootDevice
    {
        private const UInt16 ManufacturerPidStart = 0x8000;
        private const UInt16 ManufacturerPidEnd = 0xFFDF;

        private readonly IRdmAccessor _rdmAccessor;
        private readonly IRdmRuntimeModelAccessor _rdmModelAccessor;
        private readonly IRdmDeviceId _deviceId;
        private readonly UInt16 _manufacturerId;
        private readonly UInt32 _deviceIdInternal;
        private readonly UInt16 _subDeviceIndex;

        public RdmRootDevice(IRdmDeviceId deviceId,  IRdmAccessor rdmAccessor, IRdmRuntimeModelAccessor rdmModelAccessor)
        {
            if (deviceId == null)
                throw new ArgumentNullException("deviceId");

            if (rdmAccessor == null)
                throw new ArgumentNullException("rdmAccessor");

            if (rdmModelAccessor == null)
                throw new ArgumentNullException("rdmModelAccessor");

            this._rdmAccessor = rdmAccessor;
            this._rdmModelAccessor = rdmModelAccessor;
            this._manufacturerId = deviceId.ManufacturerId;
            this._deviceIdInternal = deviceId.DeviceId;
            this._subDeviceIndex = deviceId.SubDeviceIndex;
            // Built from the properties, which read the fields assigned just above, so those
            // assignments must come first. A fresh object also keeps later changes to the caller's
            // deviceId from altering this device.
            this._deviceId = new RdmDeviceId
            {
                ManufacturerId = this.ManufacturerId,
                DeviceId = this.DeviceId,
                SubDeviceIndex = this.SubDeviceIndex
            };
        }

        #region IRdmRootDevice Members

        public UInt16 ManufacturerId
        {
            get { return _manufacturerId; }
        }

        public UInt32 DeviceId
        {
            get { return _deviceIdInternal; }
        }

        public UInt16 SubDeviceIndex
        {
            get => _subDeviceIndex;
        }

        /// <summary>
        /// Each read is a model lookup; Send performs this one and the PortIndex lookup on every
        /// call.
        /// </summary>
        public Guid ControllerId
        {
            get
            {
                return _rdmModelAccessor.GetControllerIdByRdmDeviceId(_deviceId);
            }
        }

        public UInt32 PortIndex
        {
            get
            {
                return _rdmModelAccessor.GetPortIdByRdmDeviceId(_deviceId);
            }
        }

        public UInt16[] SubDeviceIndices
        {
            get { return _rdmModelAccessor.GetSubDeviceIndicesByRdmDeviceId(_deviceId); }
        }

        /// <summary>
        /// Passes this object to the model accessor, and the list comes from there on each read.
        /// </summary>
        public IList<IRdmProperty> Properties
        {
            get
            {
                return _rdmModelAccessor.GetRdmProperties(this);
            }
        }

        public IRdmProperty GetProperty(String identifier)
        {
            return _rdmModelAccessor.GetRdmProperty(identifier, this);
        }

        /// <summary>
        /// Like the port's Send, this refuses manufacturer PIDs only when the manufacturer id is the
        /// broadcast value.
        /// </summary>
        public void Send(IRdmCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            if(this.ManufacturerId == RdmDeviceId.BroadcastManufacturerID && RdmEndian.SwapUInt16(command.Pid) >= ManufacturerPidStart && RdmEndian.SwapUInt16(command.Pid) <= ManufacturerPidEnd)
                throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

            // Controller and port come from the model at send time, so a command goes wherever the
            // model places the device at that moment.
            IRdmSenderId senderId = new RdmSenderId
            {
                PortId = this.PortIndex,
                ControllerId = this.ControllerId
            };
            // Targets the stored id, including the sub-device index given at construction.
            this._rdmAccessor.ScheduleCommand(senderId, this._deviceId, command);
        }

        public void Send(IRdmCommand command, ushort subDeviceId)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            if (this.ManufacturerId == RdmDeviceId.BroadcastManufacturerID && RdmEndian.SwapUInt16(command.Pid) >= ManufacturerPidStart && RdmEndian.SwapUInt16(command.Pid) <= ManufacturerPidEnd)
                throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

            IRdmSenderId senderId = new RdmSenderId
            {
                PortId = this.PortIndex,
                ControllerId = this.ControllerId
            };
            // Keeps the manufacturer and device ids but takes the given sub-device index; the
            // stored _deviceId is left unchanged. Example: a device built with sub-device 0 and
            // sent a command with subDeviceId 3 addresses sub-device 3 for that command only.
            IRdmDeviceId rdmDeviceId = new RdmDeviceId
            {
                DeviceId = this._deviceId.DeviceId,
                ManufacturerId = this._deviceId.ManufacturerId,
                SubDeviceIndex = subDeviceId
            };
            this._rdmAccessor.ScheduleCommand(senderId, rdmDeviceId, command);
        }

        #endregion
    }
}
