/*
 * Port-level RDM front end bound to one controller and one port index. Enabling the port,
 * disabling it and reading whether it is enabled all go straight to the IRdmAccessor, keyed by the
 * controller's Id and this Index. Root devices come from the runtime model, limited to this
 * controller and port. Every send stamps the RdmSenderId with both ControllerId and PortId, so the
 * command carries this port as well as the controller. Every send also rejects manufacturer-range
 * PIDs aimed at the all-devices manufacturer id. Beyond its references and index, the port holds
 * no state of its own.
 */
using System;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Logic;

namespace Torverex.Devices.Rdm.AbstractionLayer {
    internal class RdmPort : IRdmPort {
        private readonly IRdmAccessor _rdmAccessor;
        private readonly IRdmRuntimeModelAccessor _rdmRuntimeModelAccessor;

        /// <summary>
        /// The controller is kept for its Id, which every accessor call in this class uses.
        /// </summary>
        public RdmPort(IRdmAccessor rdmAccessor, IRdmController rdmController, IRdmRuntimeModelAccessor rdmRuntimeModelAccessor, byte portId) {
            if (rdmAccessor == null) {
                throw new ArgumentNullException("rdmAccessor");
            }

            if (rdmController == null) {
                throw new ArgumentNullException("rdmController");
            }

            if (rdmRuntimeModelAccessor == null) {
                throw new ArgumentNullException("rdmRuntimeModelAccessor");
            }

            this._rdmAccessor = rdmAccessor;
            this.Controller = rdmController;
            this._rdmRuntimeModelAccessor = rdmRuntimeModelAccessor;
            this.Index = portId;
        }

        /// <summary>
        /// Read from the accessor on each access and not cached here.
        /// </summary>
        public bool IsRdmActive {
            get {
                return this._rdmAccessor.IsPortEnabled(this.Controller.Id, this.Index);
            }
        }

        public byte Index {
            get;
        }

        public IRdmRootDevice[] RootDevices {
            get {
                return this._rdmRuntimeModelAccessor.GetRootDevices(this.Controller.Id, this.Index);
            }
        }

        public IRdmController Controller {
            get;
        }

        /// <summary>
        /// Activation and deactivation only tell the accessor the new enabled state for this
        /// controller and port.
        /// </summary>
        public void Activate() {
            this._rdmAccessor.ChangePortEnabledState(this.Controller.Id, this.Index, true);
        }

        public void Deactivate() {
            this._rdmAccessor.ChangePortEnabledState(this.Controller.Id, this.Index, false);
        }

        /// <summary>
        /// A plain broadcast always targets the all-devices manufacturer, so the range check
        /// applies without condition. A swapped Pid of 0x8000 is refused, while 0xFFE0 passes.
        /// </summary>
        public void SendBroadcast(IRdmCommand command) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            if (RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Controller.Id, PortId = this.Index }, new RdmDeviceId { ManufacturerId = RdmDeviceId.BroadcastManufacturerIdAllRdmDevices, DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices }, command);
        }

        public void SendBroadcast(IRdmCommand command, ushort manufacturerId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            // Checked only for the all-devices manufacturer id. A broadcast to a single
            // manufacturer may carry a manufacturer-range PID.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Controller.Id, PortId = this.Index }, new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices }, command);
        }

        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // SubDeviceIndex keeps its default of 0, so the root device is addressed.
            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Controller.Id, PortId = this.Index }, new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId }, command);
        }

        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Controller.Id, PortId = this.Index }, new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId, SubDeviceIndex = subDeviceId }, command);
        }

        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            // The device id is checked here before its ManufacturerId is read for the PID rule.
            if (rdmDeviceId == null) {
                throw new ArgumentNullException("rdmDeviceId");
            }

            if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // The fields are copied into a new RdmDeviceId, so the scheduler does not hold the
            // caller's object.
            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Controller.Id, PortId = this.Index }, new RdmDeviceId { ManufacturerId = rdmDeviceId.ManufacturerId, DeviceId = rdmDeviceId.DeviceId, SubDeviceIndex = rdmDeviceId.SubDeviceIndex }, command);
        }

        /// <summary>
        /// The lookup is limited to this controller and port, with SubDeviceIndex 0.
        /// </summary>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId) {
            return this._rdmRuntimeModelAccessor.GetRootDevice(this.Controller.Id, this.Index, new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId });
        }
    }
}
