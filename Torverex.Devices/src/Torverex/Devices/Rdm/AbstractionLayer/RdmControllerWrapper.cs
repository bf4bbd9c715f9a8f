using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Logic;

namespace Torverex.Devices.Rdm.AbstractionLayer
{
    /// <exclude />
    internal sealed class RdmControllerWrapper : IRdmController
    {
        #region Private Members

        /// <summary>Reference to the RDM sender.</summary>
        private readonly IRdmAccessor _accessor;
        /// <summary>Reference to the runtime model</summary>
        private readonly IRdmRuntimeModelAccessor _runtimeModelAccessor;
        /// <summary>Represents the device name known by the device management.</summary>
        private readonly string _name;
        /// <summary>Reference to the id of the system model device.</summary>
        private readonly Guid _controllerId;
        /// <summary>Reference to the list of dmx ports assigned to this controller.</summary>
        private readonly IRdmPort[] _rdmPorts;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Torverex.Devices.Rdm.AbstractionLayer.RdmControllerWrapper"/> class.
        /// </summary>
        /// <param name="displayName">The name of the device (see <see cref="IDisplayName.DisplayName"/> or LiveName as fallback).</param>
        /// <param name="controllerId">Reference to the identifier of the device.</param>
        /// <param name="accessor">Provides access to the underlining interface to send RDM commands.</param>
        /// <param name="runtimeModelAccessor">Reference to the runtime model.</param>
        /// <param name="outputs">A list of indices, which was configured as a system model device output (Dmx).</param>
        public RdmControllerWrapper(string displayName, Guid controllerId, IRdmAccessor accessor, IRdmRuntimeModelAccessor runtimeModelAccessor, IList<byte> outputs)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }
            if (runtimeModelAccessor == null)
            {
                throw new ArgumentNullException("runtimeModelAccessor");
            }
            _accessor = accessor;
            _runtimeModelAccessor = runtimeModelAccessor;
            IList<IRdmPort> rdmPorts = new List<IRdmPort>();
            // outputs is not null-checked, so a null list raises NullReferenceException. Each port
            // gets this wrapper as its controller, so the wrapper is passed to the ports before
            // the id and name fields are assigned below.
            for (int i = 0; i < outputs.Count; i++)
            {
                rdmPorts.Add(new RdmPort(accessor, this, runtimeModelAccessor, outputs[i]));
            }
            _rdmPorts = rdmPorts.ToArray();
            _controllerId = controllerId;
            _name = displayName;
        }

        #endregion

        #region Public Interface
        /// <summary>
        /// Sends an RDM command as broadcast via all rdm capable controllers.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            // The pid is swapped back from its stored order before the manufacturer range check; a
            // manufacturer-specific pid cannot go to every maker.
            if (command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // The sender id restricts delivery to this controller, unlike the facade overloads,
            // which pass no sender.
            _accessor.ScheduleCommand(new RdmSenderId() { ControllerId = this.Id }, new RdmDeviceId() { ManufacturerId = RdmDeviceId.BroadcastManufacturerIdAllRdmDevices, DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices }, command);
        }

        /// <summary>
        /// Sends an RDM command as broadcast via all devices connected to this controller of a specific manufacturer
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="manufacturerId">The manufacturer id of the devices which shall receive this command.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            // A manufacturer-specific pid is allowed when the manufacturer id is concrete and
            // refused only with the all-makers value.
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices &&
                command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            _accessor.ScheduleCommand(new RdmSenderId() { ControllerId = this.Id }, new RdmDeviceId() { ManufacturerId = manufacturerId, DeviceId = RdmDeviceId.BroadcastDeviceIdAllRdmDevices }, command);
        }

        /// <summary>
        /// Sends an RDM command as broadcast via all devices connected to this controller of a specific manufacturer and device
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="manufacturerId">The manufacturer id of the device which shall receive this command.</param>
        /// <param name="deviceId">The device id of the devices which shall receive this command.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices &&
                command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            _accessor.ScheduleCommand(new RdmSenderId() { ControllerId = this.Id }, new RdmDeviceId() { ManufacturerId = manufacturerId, DeviceId = deviceId }, command);
        }

        /// <summary>
        /// Sends an RDM command via all devices connected to this controller.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="manufacturerId">The manufacturer id of the device which shall receive this command.</param>
        /// <param name="deviceId">The device id of the devices which shall receive this command.</param>
        /// <param name="subDeviceId">The sub device id of the devices which shall receive this command.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            if (manufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices &&
                command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            _accessor.ScheduleCommand(new RdmSenderId() { ControllerId = this.Id }, new RdmDeviceId() { ManufacturerId = manufacturerId, DeviceId = deviceId, SubDeviceIndex = subDeviceId }, command);
        }


        /// <summary>
        /// Sends an RDM command as broadcast via all devices connected to this controller.
        /// </summary>
        /// <param name="command">The command to be sent.</param>
        /// <param name="rdmDeviceId">The Id of the device which event shall receive this command. If this is a sub device the manufacture and device Ids have to be identical as they are configured in the device.</param>
        /// <remarks>There may be a minimal delay between this operation and the execution.</remarks>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // rdmDeviceId is not null-checked here, unlike the facade, so null raises
            // NullReferenceException.
            if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerIdAllRdmDevices &&
                command.Pid.SwapUInt16() >= RdmConstants.ManufacturerPidsFirst &&
                command.Pid.SwapUInt16() <= RdmConstants.ManufacturerPidsLast)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            _accessor.ScheduleCommand(new RdmSenderId() { ControllerId = this.Id }, new RdmDeviceId() { ManufacturerId = rdmDeviceId.ManufacturerId, DeviceId = rdmDeviceId.DeviceId, SubDeviceIndex = rdmDeviceId.SubDeviceIndex }, command);
        }

        /// <summary>
        /// Gets a root device for a given device id if it belongs this controller.
        /// </summary>
        /// <param name="deviceId">The device id of the root device to be resolved.</param>
        /// <returns>Returns the root device for the specified id or null otherwise.</returns>
        public IRdmRootDevice GetRootDevice(IRdmDeviceId deviceId)
        {
            // The lookup is scoped to this controller's id, so a device on another controller
            // gives null.
            return _runtimeModelAccessor.GetRootDevice(this.Id, deviceId);
        }
        #endregion

        #region IRdmController

        /// <summary>
        /// Gets the name of this controller.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the Id of this controller which can be used as criterion on other GetController methods.
        /// </summary>
        /// <value>Returns a GUID.</value>
        public Guid Id
        {
            get { return _controllerId; }
        }

        /// <summary>
        /// Gets a list of RDM ports which are provided by this controller.
        /// </summary>
        /// <value>Returns a list of ports..</value>
        /// <remarks>Some RDM controller may contain more than one port/</remarks>
        public IRdmPort[] Ports
        {
            get { return _rdmPorts; }
        }

        /// <summary>
        /// Gets a list of all root devices of all ports within this controller.
        /// </summary>
        /// <value>A list of root devices.</value>
        public IRdmRootDevice[] RootDevices {
            get
            {
                return _runtimeModelAccessor.GetRootDevices(Id);
            }
        }

        /// <summary>
        /// Gets a root device based by the specified id which should be of this controller.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer part of the device Id</param>
        /// <param name="deviceId">The device part of the device Id</param>
        /// <returns>Returns the root device for the specified id.</returns>
        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            return GetRootDevice(new RdmDeviceId
            {
                DeviceId = deviceId,
                ManufacturerId = manufacturerId
            });
        }

        #endregion
    }
}
