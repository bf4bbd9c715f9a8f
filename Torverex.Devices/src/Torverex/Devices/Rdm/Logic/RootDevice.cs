/*
 * Addresses one RDM root device and sends commands to it. The constructor copies the manufacturer,
 * device and sub device ids into readonly fields and into a private RdmDeviceId, so later changes
 * to the caller's object do not reach this instance. Controller id, port index, sub device indices
 * and properties are looked up through the runtime model accessor on every access, using that
 * private id or this instance. Each send builds its sender id from those lookups before scheduling
 * the command through the RDM accessor.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
    internal sealed class RootDevice : IRdmRootDevice
    {
        private readonly IRdmAccessor _rdmAccessor;
        private readonly IRdmRuntimeModelAccessor _rdmRuntimeModelAccessor;
        /// <summary>
        /// Private copy used as the lookup key and as the target of Send(command); it is never
        /// handed out, so it stays equal to the three readonly fields.
        /// </summary>
        private readonly IRdmDeviceId _rdmDeviceId;
        private readonly ushort _manufacturerId;
        private readonly uint _deviceId;
        private readonly ushort _subDeviceIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="RootDevice"/> class.
        /// </summary>
        /// <param name="rdmDeviceId">The identifiers.</param>
        /// <param name="rdmAccessor">The message receiver.</param>
        /// <exception cref="ArgumentNullException">
        /// rdmDeviceId
        /// or
        /// rdmAccessor
        /// or
        /// rdmRuntimeModelAccessor
        /// </exception>
        public RootDevice(IRdmDeviceId rdmDeviceId, IRdmAccessor rdmAccessor, IRdmRuntimeModelAccessor rdmRuntimeModelAccessor)
        {
            if (rdmDeviceId == null)
            {
                throw new ArgumentNullException(nameof(rdmDeviceId));
            }

            if (rdmAccessor == null)
            {
                throw new ArgumentNullException(nameof(rdmAccessor));
            }

            if (rdmRuntimeModelAccessor == null)
            {
                throw new ArgumentNullException(nameof(rdmRuntimeModelAccessor));
            }

            _rdmAccessor = rdmAccessor;
            _rdmRuntimeModelAccessor = rdmRuntimeModelAccessor;

            _manufacturerId = rdmDeviceId.ManufacturerId;
            _deviceId = rdmDeviceId.DeviceId;
            _subDeviceIndex = rdmDeviceId.SubDeviceIndex;
            // Built from the properties, which read the fields assigned just above, so those
            // assignments must come first; otherwise this copy would hold zeros.
            _rdmDeviceId = new RdmDeviceId()
            {
                ManufacturerId = ManufacturerId,
                DeviceId = DeviceId,
                SubDeviceIndex = SubDeviceIndex,
            };
        }

        public ushort ManufacturerId
        {
            get
            {
                return _manufacturerId;
            }
        }

        public uint DeviceId
        {
            get
            {
                return _deviceId;
            }
        }

        public ushort SubDeviceIndex
        {
            get
            {
                return _subDeviceIndex;
            }
        }

        /// <summary>
        /// Resolved from the runtime model on each read rather than stored at construction.
        /// </summary>
        public Guid ControllerId
        {
            get
            {
                return _rdmRuntimeModelAccessor.GetControllerIdByRdmDeviceId(_rdmDeviceId);
            }
        }

        public byte PortIndex
        {
            get
            {
                return _rdmRuntimeModelAccessor.GetPortIdByRdmDeviceId(_rdmDeviceId);
            }
        }

        public ushort[] SubDeviceIndices
        {
            get
            {
                return _rdmRuntimeModelAccessor.GetSubDeviceIndicesByRdmDeviceId(_rdmDeviceId);
            }
        }

        /// <summary>
        /// Passes this instance, not just the id, to the accessor.
        /// </summary>
        public IList<IRdmProperty> Properties
        {
            get
            {
                return _rdmRuntimeModelAccessor.GetRdmProperties(this);
            }
        }

        public IRdmProperty GetProperty(string identifier)
        {
            return _rdmRuntimeModelAccessor.GetRdmProperty(identifier, this);
        }

        /// <summary>
        /// As in RdmPort.Send, the 0x8000 to 0xFFDF Pid range is rejected only when the manufacturer
        /// id is the broadcast value 0xFFFF.
        /// </summary>
        public void Send(IRdmCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (ManufacturerId == RdmDeviceId.BroadcastManufacturerID && Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            // PortIndex and ControllerId each query the runtime model, so one send makes two
            // lookups; the target is the private id, including the sub device index given at
            // construction.
            IRdmSenderId rdmSenderId = new RdmSenderId()
            {
                PortId = PortIndex,
                ControllerId = ControllerId
            };

            _rdmAccessor.ScheduleCommand(rdmSenderId, _rdmDeviceId, command);
        }

        /// <summary>
        /// Targets another sub device of the same root device; the Pid check still uses the root
        /// device's manufacturer id, and the sender is resolved the same way as in Send(command).
        /// </summary>
        public void Send(IRdmCommand command, ushort subDeviceId)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (ManufacturerId == RdmDeviceId.BroadcastManufacturerID && Logic.RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && Logic.RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
            {
                throw new InvalidOperationException(Strings.InvalidOperationExceptionManufacturerPidAsBroadcast);
            }

            IRdmSenderId rdmSenderId = new RdmSenderId()
            {
                PortId = PortIndex,
                ControllerId = ControllerId
            };

            // A new id is built for each call, so the stored _rdmDeviceId keeps its own sub device
            // index.
            IRdmDeviceId rdmDeviceId = new RdmDeviceId()
            {
                DeviceId = _rdmDeviceId.DeviceId,
                ManufacturerId = _rdmDeviceId.ManufacturerId,
                SubDeviceIndex = subDeviceId
            };

            _rdmAccessor.ScheduleCommand(rdmSenderId, rdmDeviceId, command);
        }
    }
}
