/*
 * Sends RDM commands through one port of a controller. Each send builds a sender id from the
 * controller's Id and this port's index, and a target device id. It then hands both, with the
 * command, to the RDM accessor for scheduling. The enabled state and the root devices are read
 * through the accessors on each access rather than kept here. The one-argument SendBroadcast
 * rejects any command whose Pid, after RdmEndian.SwapUInt16, lies between 0x8000 and 0xFFDF; the
 * other sends reject that range only when the target manufacturer id is the 0xFFFF broadcast
 * value.
 */
using System;

using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
    internal sealed class RdmPort : IRdmPort, IRdmCommandSender, IRdmRootDeviceProvider
    {
        private readonly IRdmAccessor _rdmAccessor;
        private readonly IRdmRuntimeModelAccessor _rdmRuntimeModelAccessor;
        private readonly byte _portIndex;
        private readonly IRdmController _rdmControllerModel;

        /// <summary>
        /// All three collaborators are required and checked first; the port index is not
        /// range-checked.
        /// </summary>
        public RdmPort(IRdmAccessor rdmAccessor, IRdmController rdmControllerModel, IRdmRuntimeModelAccessor rdmRuntimeModelAccessor, byte portIndex)
        {
            if (rdmAccessor == null)
            {
                throw new ArgumentNullException(nameof(rdmAccessor));
            }

            if (rdmControllerModel == null)
            {
                throw new ArgumentNullException(nameof(rdmControllerModel));
            }

            if (rdmRuntimeModelAccessor == null)
            {
                throw new ArgumentNullException(nameof(rdmRuntimeModelAccessor));
            }

            _rdmAccessor = rdmAccessor;
            _rdmControllerModel = rdmControllerModel;
            _rdmRuntimeModelAccessor = rdmRuntimeModelAccessor;
            _portIndex = portIndex;
        }

        /// <summary>
        /// Asks the accessor on every read, keyed by controller id and port index.
        /// </summary>
        public bool IsRdmActive
        {
            get
            {
                return _rdmAccessor.IsPortEnabled(Controller.Id, Index);
            }
        }

        public byte Index
        {
            get
            {
                return _portIndex;
            }
        }

        /// <summary>
        /// Fetched from the runtime model on each call, so a new array comes from the accessor
        /// every time.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                return _rdmRuntimeModelAccessor.GetRootDevices(Controller.Id, Index);
            }
        }

        public IRdmController Controller
        {
            get
            {
                return _rdmControllerModel;
            }
        }

        /// <summary>
        /// Activate and Deactivate only change the enabled flag stored by the accessor for this
        /// controller and port.
        /// </summary>
        public void Activate()
        {
            _rdmAccessor.ChangePortEnabledState(Controller.Id, Index, true);
        }

        public void Deactivate()
        {
            _rdmAccessor.ChangePortEnabledState(Controller.Id, Index, false);
        }

        /// <summary>
        /// Targets every device on the port: manufacturer id and device id are both the all-ones
        /// broadcast values, and SubDeviceIndex stays at its default of 0.
        /// </summary>
        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Unlike the other sends, this range test does not depend on the manufacturer id, e.g.
            // a Pid that swaps to 0x8001 throws here while one that swaps to 0x1000 passes.
            if (Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            IRdmSenderId rdmSenderId = new RdmSenderId()
            {
                ControllerId = Controller.Id,
                PortId = Index
            };

            IRdmDeviceId rdmDeviceId = new RdmDeviceId()
            {
                ManufacturerId = RdmDeviceId.BroadcastManufacturerID,
                DeviceId = RdmDeviceId.BroadcastDeviceId
            };

            _rdmAccessor.ScheduleCommand(rdmSenderId, rdmDeviceId, command);
        }

        /// <summary>
        /// With a specific manufacturer id this addresses that manufacturer's devices only; passing
        /// 0xFFFF makes it a full broadcast, and the Pid range check then applies.
        /// </summary>
        public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (manufacturerId == RdmDeviceId.BroadcastManufacturerID && Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            IRdmSenderId rdmSenderId = new RdmSenderId()
            {
                ControllerId = Controller.Id,
                PortId = Index
            };

            IRdmDeviceId rdmDeviceId = new RdmDeviceId()
            {
                ManufacturerId = manufacturerId,
                DeviceId = RdmDeviceId.BroadcastDeviceId
            };

            _rdmAccessor.ScheduleCommand(rdmSenderId, rdmDeviceId, command);
        }

        /// <summary>
        /// Addresses one device, with SubDeviceIndex left at 0; a manufacturer id of 0xFFFF
        /// triggers the Pid range check whatever the device id is.
        /// </summary>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (manufacturerId == RdmDeviceId.BroadcastManufacturerID && Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            IRdmSenderId rdmSenderId = new RdmSenderId()
            {
                ControllerId = Controller.Id,
                PortId = Index
            };

            IRdmDeviceId rdmDeviceId = new RdmDeviceId()
            {
                ManufacturerId = manufacturerId,
                DeviceId = deviceId
            };

            _rdmAccessor.ScheduleCommand(rdmSenderId, rdmDeviceId, command);
        }

        /// <summary>
        /// Same as the overload above, but with an explicit sub device index.
        /// </summary>
        public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (manufacturerId == RdmDeviceId.BroadcastManufacturerID && Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            IRdmSenderId rdmSenderId = new RdmSenderId()
            {
                ControllerId = Controller.Id,
                PortId = Index
            };

            IRdmDeviceId rdmDeviceId = new RdmDeviceId()
            {
                ManufacturerId = manufacturerId,
                DeviceId = deviceId,
                SubDeviceIndex = subDeviceId
            };

            _rdmAccessor.ScheduleCommand(rdmSenderId, rdmDeviceId, command);
        }

        /// <summary>
        /// Copies the caller's three id fields into a new RdmDeviceId, so the id that gets
        /// scheduled is a separate object from the one passed in.
        /// </summary>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }

            if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerID && Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            IRdmSenderId rdmSenderId = new RdmSenderId()
            {
                ControllerId = Controller.Id,
                PortId = Index
            };

            IRdmDeviceId deviceId = new RdmDeviceId()
            {
                ManufacturerId = rdmDeviceId.ManufacturerId,
                DeviceId = rdmDeviceId.DeviceId,
                SubDeviceIndex = rdmDeviceId.SubDeviceIndex
            };

            _rdmAccessor.ScheduleCommand(rdmSenderId, deviceId, command);
        }

        public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
        {
            // Builds a lookup id from manufacturer and device id only, leaving the sub device
            // index at 0, and asks the runtime model for the device under this controller and
            // port.
            return _rdmRuntimeModelAccessor.GetRootDevice(Controller.Id, Index, new RdmDeviceId() { ManufacturerId = manufacturerId, DeviceId = deviceId });
        }
    }
}
