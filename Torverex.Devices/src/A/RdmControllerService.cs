using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Logic;

namespace A
{
    internal sealed class RdmControllerService : IRdmController, IRdmCommandSender, IRdmRootDeviceProvider
    {
        #region Fields

        private const ushort FirstManufacturerPid = 0x8000; // first manufacturer specific pid
        private const ushort LastManufacturerPid = 0xFFDF; // last manufacturer specific pid

        private readonly IRdmAccessor rdmAccessor;
        private readonly IRdmRuntimeModelAccessor runtimeModelAccessor;
        private readonly string name;
        private readonly Guid id;
        /// <summary>
        /// Ports are built once in the constructor. Item1 of each tuple is the port index and Item2
        /// is the RDM-enabled flag.
        /// </summary>
        private readonly IRdmPort[] ports;

        #endregion

        /// <summary>
        /// Creates a new <see cref="RdmControllerService"/> Instance.
        /// </summary>
        /// <param name="name">the name of the controller</param>
        /// <param name="id">the uinque id of the controller</param>
        /// <param name="rdmAccessor">the command enqueue</param>
        /// <param name="rdmKeyValueStore">the data path mgmt</param>
        /// <param name="componentTuples">all ports, each entry is an item port and has rdm enabled values</param>
        public RdmControllerService(string name, Guid id, IRdmAccessor rdmAccessor, IRdmRuntimeModelAccessor rdmKeyValueStore, IList<Tuple<uint, bool>> componentTuples)
        {
            if (rdmAccessor == null) throw new ArgumentNullException(nameof(rdmAccessor));
            if (rdmKeyValueStore == null) throw new ArgumentNullException(nameof(rdmKeyValueStore));

            this.rdmAccessor = rdmAccessor;
            this.runtimeModelAccessor = rdmKeyValueStore;

            IList<IRdmPort> ports = new List<IRdmPort>();
            // A null componentTuples throws NullReferenceException here.
            for (int i = 0; i < componentTuples.Count; i++)
            {
                ports.Add(new TUA(rdmAccessor, this, rdmKeyValueStore, componentTuples[i].Item1, componentTuples[i].Item2));
            }

            this.ports = ports.ToArray();

            this.id = id;
            this.name = name;
        }

        #region BroadcastSending

        /// <summary>
        /// Send a broadcast command to this controller
        /// </summary>
        /// <param name="command">the command</param>
        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid
                && RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // Each command is scoped to this controller through DUA's ControllerId, unlike the
            // system-wide sends in RdmFactory.
            this.rdmAccessor.ScheduleCommand(new DUA() {ControllerId = this.Id},
                new RdmDeviceId()
                {
                    ManufacturerId = RdmDeviceId.BroadcastManufacturerId,
                    DeviceId = RdmDeviceId.BroadcastDeviceId
                }, command);
        }

        /// <summary>
        /// Send a broadcast command to this controller in a manufacturer domain
        /// </summary>
        /// <param name="command">the command</param>
        /// <param name="manufacturerId">the manufacturer id in which a unicast should be queued</param>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerId &&
                RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid &&
                RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this.rdmAccessor.ScheduleCommand(new DUA() {ControllerId = this.Id},
                new RdmDeviceId()
                {
                    ManufacturerId = manufacturerId,
                    DeviceId = RdmDeviceId.BroadcastDeviceId
                }, command);
        }
        #endregion

        #region UnicastSending


        /// <summary>
        /// Send a command to this controller in full addressing
        /// </summary>
        /// <param name="command">the command</param>
        /// <param name="manufacturerId">the manufacturer id</param>
        /// <param name="deviceId">the device id</param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerId &&
                RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid &&
                RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this.rdmAccessor.ScheduleCommand(new DUA() {ControllerId = this.Id},
                new RdmDeviceId()
                {
                    ManufacturerId = manufacturerId,
                    DeviceId = deviceId
                }, command);
        }

        /// <summary>
        /// Send a command to a 'device' of this controller
        /// </summary>
        /// <param name="command">the command</param>
        /// <param name="manufacturerId">the manufacturer id</param>
        /// <param name="deviceId">the device id</param>
        /// <param name="subDeviceId">the subdevice id</param>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerId &&
                RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid &&
                RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this.rdmAccessor.ScheduleCommand(new DUA() {ControllerId = this.Id},
                new RdmDeviceId()
                {
                    ManufacturerId = manufacturerId,
                    DeviceId = deviceId,
                    SubDeviceIndex = subDeviceId
                }, command);
        }


        /// <summary>
        /// Send a command to a 'sub device' of this controller
        /// </summary>
        /// <param name="command">the command</param>
        /// <param name="rdmDeviceId">the address where to send >= or == root device</param>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            // A null rdmDeviceId throws NullReferenceException here, because it is not checked
            // first.
            if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerId &&
                RdmEndian.SwapUInt16(command.Pid) >= FirstManufacturerPid &&
                RdmEndian.SwapUInt16(command.Pid) <= LastManufacturerPid)
            {
                throw new InvalidOperationException(QIA.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            this.rdmAccessor.ScheduleCommand(new DUA() {ControllerId = this.Id},
                new RdmDeviceId()
                {
                    ManufacturerId = rdmDeviceId.ManufacturerId,
                    DeviceId = rdmDeviceId.DeviceId,
                    SubDeviceIndex = rdmDeviceId.SubDeviceIndex
                }, command);
        }

        #endregion

        #region Logic
        /// <summary>
        /// Gets a root device
        /// </summary>
        /// <param name="address">the unique address of this device</param>
        /// <returns>maybe null</returns>
        public IRdmRootDevice GetRootDeviceByUid(IRdmDeviceId address)
        {
            // The lookup is limited to devices found under this controller's id.
            return this.runtimeModelAccessor.GetRootDevice(this.Id, address);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The name of the controller
        /// </summary>
        public string Name { get { return this.name; } }

        /// <summary>
        /// The unique Id of this controller within the system (if a system device is present it must be its unique id)
        /// </summary>
        public Guid Id { get { return this.id; } }

        /// <summary>
        /// All Ports
        /// </summary>
        public IRdmPort[] Ports { get { return this.ports; } }

        /// <summary>
        /// All root devices in this universe
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get { return this.runtimeModelAccessor.GetRootDevices(this.Id); }
        }
        #endregion

        /// <summary>
        /// Gets a root device
        /// </summary>
        /// <param name="manufacturerId">the manufacturer id</param>
        /// <param name="deviceId">the device id</param>
        /// <returns>MAYBE NULL</returns>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            return this.GetRootDeviceByUid(new RdmDeviceId()
            {
                ManufacturerId = manufacturerId,
                DeviceId = deviceId
            });
        }
    }
}
