/*
 * Controller-level RDM front end that validates and addresses commands and passes them to the
 * IRdmAccessor for scheduling. Device lookups are delegated to the IRdmRuntimeModelAccessor, keyed
 * by this controller's Id. The constructor creates one RdmPort per given port index, and each port
 * shares the same accessors and points back at this controller. Every send builds an RdmSenderId
 * that carries only ControllerId and leaves PortId null, unlike sends made through an RdmPort.
 * Each send refuses manufacturer-range PIDs when the target manufacturer is the all-devices
 * broadcast id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Logic;

namespace Torverex.Devices.Rdm.AbstractionLayer {
    internal class RdmController : IRdmController {
        private readonly IRdmAccessor _rdmAccessor;
        private readonly IRdmRuntimeModelAccessor _runtimeModelAccessor;

        public RdmController(string controllerName, Guid controllerId, IRdmAccessor rdmAccessor, IRdmRuntimeModelAccessor runtimeModelAccessor, IList<byte> portIndices) {
            if (rdmAccessor == null) {
                throw new ArgumentNullException("rdmAccessor");
            }

            if (runtimeModelAccessor == null) {
                throw new ArgumentNullException("runtimeModelAccessor");
            }

            this._rdmAccessor = rdmAccessor;
            this._runtimeModelAccessor = runtimeModelAccessor;
            IList<IRdmPort> ports = new List<IRdmPort>();

            // Ports follow the order of portIndices. A repeated index yields two ports with the
            // same Index.
            for (int index = 0; index < portIndices.Count; index++) {
                ports.Add(new RdmPort(rdmAccessor, this, runtimeModelAccessor, portIndices[index]));
            }

            this.Ports = ports.ToArray();
            this.Id = controllerId;
            this.Name = controllerName;
        }

        public string Name {
            get;
        }

        public Guid Id {
            get;
        }

        public IRdmPort[] Ports {
            get;
        }

        public IRdmRootDevice[] RootDevices {
            // Queried from the runtime model on every read and not cached here.
            get {
                return this._runtimeModelAccessor.GetRootDevices(this.Id);
            }
        }

        public void SendBroadcast(IRdmCommand command) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            // A plain broadcast always targets the all-devices manufacturer, so the range check
            // applies without condition. A swapped Pid of 0x8000 or 0xFFDF is refused, while
            // 0x7FFF or 0xFFE0 passes.
            if (RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Id }, new RdmDeviceId { ManufacturerId = RdmDeviceId.BroadcastManufacturerIdAllRdmDevices, DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices }, command);
        }

        public void SendBroadcast(IRdmCommand command, ushort manufacturerId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            // The check applies only when manufacturerId is the all-devices id. A broadcast
            // limited to one manufacturer, for example 0x1234, may carry a PID from the
            // manufacturer range.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Id }, new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices }, command);
        }

        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // SubDeviceIndex is not set, so it keeps its default of 0.
            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Id }, new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId }, command);
        }

        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Id }, new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId, SubDeviceIndex = subDeviceId }, command);
        }

        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId) {
            if (command == null) {
                throw new ArgumentNullException("command");
            }

            if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF) {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // The caller's id fields are copied into a new RdmDeviceId instead of handing the
            // caller's object to the scheduler.
            this._rdmAccessor.ScheduleCommand(new RdmSenderId { ControllerId = this.Id }, new RdmDeviceId { ManufacturerId = rdmDeviceId.ManufacturerId, DeviceId = rdmDeviceId.DeviceId, SubDeviceIndex = rdmDeviceId.SubDeviceIndex }, command);
        }

        public IRdmRootDevice GetRootDevice(IRdmDeviceId deviceId) {
            return this._runtimeModelAccessor.GetRootDevice(this.Id, deviceId);
        }

        /// <summary>
        /// The lookup id has SubDeviceIndex 0, its default.
        /// </summary>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId) {
            return this.GetRootDevice(new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId });
        }
    }
}
