/*
 * Represents one RDM root device by its manufacturer, device and sub-device ids, copied at
 * construction. Its controller, port, sub-device indices and properties are not stored here. They
 * are looked up from the runtime model on each access, using a private copy of the id. Sending
 * builds the sender from those lookups and schedules the command through the IRdmAccessor, either
 * to the device's own id or to a chosen sub-device of it.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.AbstractionLayer {
    internal class RdmRootDevice : IRdmRootDevice {
        private readonly IRdmAccessor _rdmAccessor;
        private readonly IRdmRuntimeModelAccessor _runtimeModelAccessor;
        private readonly IRdmDeviceId _rdmDeviceId;

        public RdmRootDevice(IRdmDeviceId rdmDeviceId, IRdmAccessor rdmAccessor, IRdmRuntimeModelAccessor runtimeModelAccessor) {
            if (rdmDeviceId == null) {
                throw new ArgumentNullException("rdmDeviceId");
            }

            if (rdmAccessor == null) {
                throw new ArgumentNullException("rdmAccessor");
            }

            if (runtimeModelAccessor == null) {
                throw new ArgumentNullException("runtimeModelAccessor");
            }

            this._rdmAccessor = rdmAccessor;
            this._runtimeModelAccessor = runtimeModelAccessor;
            this.ManufacturerId = rdmDeviceId.ManufacturerId;
            this.DeviceId = rdmDeviceId.DeviceId;
            this.SubDeviceIndex = rdmDeviceId.SubDeviceIndex;
            // A separate RdmDeviceId built from the copied values, so later changes to the
            // caller's object reach neither the lookups nor the send targets.
            this._rdmDeviceId = new RdmDeviceId { ManufacturerId = this.ManufacturerId, DeviceId = this.DeviceId, SubDeviceIndex = this.SubDeviceIndex };
        }

        public ushort ManufacturerId {
            get;
        }

        public uint DeviceId {
            get;
        }

        public ushort SubDeviceIndex {
            get;
        }

        public Guid ControllerId {
            get {
                return this._runtimeModelAccessor.GetControllerIdByRdmDeviceId(this._rdmDeviceId);
            }
        }

        public byte PortIndex {
            get {
                return this._runtimeModelAccessor.GetPortIdByRdmDeviceId(this._rdmDeviceId);
            }
        }

        public ushort[] SubDeviceIndices {
            get {
                return this._runtimeModelAccessor.GetSubDeviceIndicesByRdmDeviceId(this._rdmDeviceId);
            }
        }

        /// <summary>
        /// The model receives this instance itself, not just its id.
        /// </summary>
        public IList<IRdmProperty> Properties {
            get {
                return this._runtimeModelAccessor.GetRdmProperties(this);
            }
        }

        public IRdmProperty GetProperty(string identifier) {
            return this._runtimeModelAccessor.GetRdmProperty(identifier, this);
        }

        public void Send(IRdmCommand command) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            // Manufacturer-range PIDs are refused only when this device's id is the all-manufacturer
            // broadcast id.
            if (this.ManufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // ControllerId and PortIndex each query the runtime model, so every send does two
            // lookups at the moment of sending.
            IRdmSenderId sender = new RdmSenderId { PortId = this.PortIndex, ControllerId = this.ControllerId };
            this._rdmAccessor.ScheduleCommand(sender, this._rdmDeviceId, command);
        }

        /// <summary>
        /// Sends to the given sub-device of this root device, while the PID rule still uses this
        /// device's ManufacturerId.
        /// </summary>
        public void Send(IRdmCommand command, ushort subDeviceId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            if (this.ManufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            IRdmSenderId sender = new RdmSenderId { PortId = this.PortIndex, ControllerId = this.ControllerId };
            IRdmDeviceId receiver = new RdmDeviceId { DeviceId = this._rdmDeviceId.DeviceId, ManufacturerId = this._rdmDeviceId.ManufacturerId, SubDeviceIndex = subDeviceId };
            this._rdmAccessor.ScheduleCommand(sender, receiver, command);
        }
    }
}
