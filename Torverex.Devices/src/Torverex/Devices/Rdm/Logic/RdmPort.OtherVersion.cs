/*
 * Sends RDM commands through one controller port and reads its root devices. Each send overload
 * checks its arguments and rejects commands whose converted PID lies in the manufacturer range
 * when the target manufacturer is the broadcast value. It then hands the accessor a sender id made
 * of the controller id and this port index, a target device id, and the command. Root device
 * lookups go to the runtime model accessor with the same controller id and index.
 */
using System;
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
	internal sealed class RdmPort : IRdmPort, IRdmCommandSender, IRdmRootDeviceProvider
    {
        /// <summary>
        /// Inclusive bounds: a converted PID of 0x8000 or 0xFFDF is refused for a broadcast
        /// manufacturer, while 0x7FFF and 0xFFE0 pass.
        /// </summary>
        private const UInt16 ManufacturerPidStart = 0x8000;
        private const UInt16 ManufacturerPidEnd = 0xFFDF;

        private readonly IRdmAccessor _rdmAccessor;
        private readonly IRdmRuntimeModelAccessor _rdmModelAccessor;
        private readonly Boolean _rdmActive;
        private readonly UInt32 _index;
        private readonly IRdmController _controller;

        /// <summary>
        /// The three references must be non-null; index and rdmActive are stored as given without
        /// checks.
        /// </summary>
        public RdmPort(IRdmAccessor rdmAccessor, IRdmController controller, IRdmRuntimeModelAccessor rdmModelAccessor, UInt32 index, bool rdmActive)
        {
            if (rdmAccessor == null)
                throw new ArgumentNullException("rdmAccessor");

            if (controller == null)
                throw new ArgumentNullException("controller");

            if (rdmModelAccessor == null)
                throw new ArgumentNullException("rdmModelAccessor");

            _rdmAccessor = rdmAccessor;
            _controller = controller;
            _rdmModelAccessor = rdmModelAccessor;
            _rdmActive = rdmActive;
            _index = index;
        }

        #region IRdmPort Members

        /// <summary>
        /// Only reports the flag given at construction; the send methods in this class don't read
        /// it.
        /// </summary>
        public Boolean IsRdmActive
        {
            get { return _rdmActive; }
        }

        public UInt32 Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Queried from the model accessor on every read, so the array reflects the model at that
        /// moment; nothing is cached.
        /// </summary>
        public IRdmRootDevice[] RootDevices
        {
            get
            {
                return _rdmModelAccessor.GetRootDevices(Controller.Id, Index);
            }
        }

        public IRdmController Controller
        {
            get { return _controller; }
        }

        public void SendBroadcast(IRdmCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // The range test uses RdmEndian.SwapUInt16(command.Pid), not Pid itself. This overload
            // always targets the broadcast manufacturer, so it refuses the range unconditionally.
            if (RdmEndian.SwapUInt16(command.Pid) >= ManufacturerPidStart && RdmEndian.SwapUInt16(command.Pid) <= ManufacturerPidEnd)
                throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

            _rdmAccessor.ScheduleCommand(
                            new RdmSenderId { ControllerId = Controller.Id, PortId = Index },
                            new RdmDeviceId { ManufacturerId = RdmDeviceId.ManufacturerIdBroadcast, DeviceId = RdmDeviceId.DeviceIdBroadcast },
                            command
                        );
        }

        /// <summary>
        /// Targets every device of the given manufacturer; manufacturer PIDs are allowed unless
        /// manufacturerId itself equals the broadcast value.
        /// </summary>
        public void SendBroadcast(IRdmCommand command, UInt16 manufacturerId)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            if (manufacturerId == RdmDeviceId.ManufacturerIdBroadcast && RdmEndian.SwapUInt16(command.Pid) >= ManufacturerPidStart && RdmEndian.SwapUInt16(command.Pid) <= ManufacturerPidEnd)
                throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

            _rdmAccessor.ScheduleCommand(
                            new RdmSenderId { ControllerId = Controller.Id, PortId = Index },
                            new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = RdmDeviceId.DeviceIdBroadcast },
                            command
                        );
        }

        public void Send(IRdmCommand command, UInt16 manufacturerId, UInt32 deviceId)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            if (manufacturerId == RdmDeviceId.ManufacturerIdBroadcast && RdmEndian.SwapUInt16(command.Pid) >= ManufacturerPidStart && RdmEndian.SwapUInt16(command.Pid) <= ManufacturerPidEnd)
                throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

            // SubDeviceIndex is left at its default here; the next overload sets it.
            _rdmAccessor.ScheduleCommand(
                            new RdmSenderId { ControllerId = Controller.Id, PortId = Index },
                            new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId },
                            command
                        );
        }

        public void Send(IRdmCommand command, UInt16 manufacturerId, UInt32 deviceId, UInt16 subDeviceId)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            if(manufacturerId == RdmDeviceId.ManufacturerIdBroadcast && RdmEndian.SwapUInt16(command.Pid) >= ManufacturerPidStart && RdmEndian.SwapUInt16(command.Pid) <= ManufacturerPidEnd)
                throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

            _rdmAccessor.ScheduleCommand(
                            new RdmSenderId { ControllerId = Controller.Id, PortId = Index },
                            new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId, SubDeviceIndex = subDeviceId },
                            command
                        );
        }

        /// <summary>
        /// The fields are copied into a new RdmDeviceId, so the scheduled id is not the caller's
        /// object. A null rdmDeviceId throws before the PID check reads it.
        /// </summary>
        public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            if (rdmDeviceId == null)
                throw new ArgumentNullException("rdmDeviceId");

            if (rdmDeviceId.ManufacturerId == RdmDeviceId.ManufacturerIdBroadcast && RdmEndian.SwapUInt16(command.Pid) >= ManufacturerPidStart && RdmEndian.SwapUInt16(command.Pid) <= ManufacturerPidEnd)
                throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

            _rdmAccessor.ScheduleCommand(
                            new RdmSenderId { ControllerId = Controller.Id, PortId = Index },
                            new RdmDeviceId { ManufacturerId = rdmDeviceId.ManufacturerId, DeviceId = rdmDeviceId.DeviceId, SubDeviceIndex = rdmDeviceId.SubDeviceIndex },
                            command
                        );
        }

        public IRdmRootDevice GetRootDeviceByUid(UInt16 manufacturerId, UInt32 deviceId)
        {
            // The lookup id carries only manufacturer and device ids, with SubDeviceIndex at its
            // default, scoped to this controller and port.
            return _rdmModelAccessor.GetRootDevice(Controller.Id, Index, new RdmDeviceId { ManufacturerId = manufacturerId, DeviceId = deviceId });
        }

        #endregion
    }
}
