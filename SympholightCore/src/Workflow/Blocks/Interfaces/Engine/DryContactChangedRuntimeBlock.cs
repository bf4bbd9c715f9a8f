/*
 * Mirrors a device's digital inputs onto boolean data output ports, one port per input, numbered
 * from 1. When an interface is bound, the current bitmask sets every existing port. The ids of
 * ports that don't exist yet are remembered, and those ports are set from the bitmask when
 * OnPortCreated reports them. After that, DigitalInputChanged events update single ports.
 * RunInternal does no work of its own and always reports success. GetDevice rebinds the interface
 * when the target, its validity or the live device changes.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class DryContactChangedRuntimeBlock : InterfaceBasedRuntimeBlock<IDigitalInputInterface>
    {
        /// <summary>
        /// Ids of ports that had no runtime port when an input value was known. OnPortCreated
        /// consumes them.
        /// </summary>
        private readonly HashSet<string> _portsToInitialize;

        public DryContactChangedRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType blockType, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<IDigitalInputInterface> interfaceRepository, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, interfaceProvider, interfaceRepository, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _portsToInitialize = new HashSet<string>();

            GetDevice();
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            return true;
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);
            GetDevice();
        }

        protected override void OnIsTargetValidChanged(bool isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);
            if (isTargetValid)
            {
                GetDevice();
            }
        }

        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            base.OnLiveDeviceChanged(oldDevice, newDevice);
            GetDevice();
        }

        protected override void OnInterfaceAdded(IDigitalInputInterface ifc)
        {
            base.OnInterfaceAdded(ifc);

            InitializeFromHardware(ifc);

            ifc.DigitalInputChanged += HandleInterfaceDigitalInputChanged;

            SetInterface(ifc);
        }

        protected override void OnInterfaceRemoved(IDigitalInputInterface ifc)
        {
            base.OnInterfaceRemoved(ifc);

            ifc.DigitalInputChanged -= HandleInterfaceDigitalInputChanged;
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            // Remove takes the id out of the pending set even when no interface is bound; in that
            // case the port is left unset.
            if (_portsToInitialize.Remove(port.Identifier) && Interface != null)
            {
                // The identifier is expected to be "DryContact" followed by a 1-based number, and
                // int.Parse throws otherwise. For example, "DryContact3" gives index 2 and tests
                // bit 4 of the bitmask.
                int index = int.Parse(port.Identifier.Substring("DryContact".Length)) - 1;
                var runtimePort = (RuntimeDataPort<bool>)port;
                runtimePort.SetValueFromOwner(this, (Interface.Bitmask & (1 << index)) != 0);

                // The block is scheduled so that downstream blocks pick up the value just set.
                Owner.ScheduleBlock(this);
            }
        }

        /// <summary>
        /// Unsubscribes and unbinds any current interface first, so events from the old device stop
        /// updating ports. It then binds the first digital-input interface found.
        /// </summary>
        private void GetDevice()
        {
            if (Interface != null)
            {
                Interface.DigitalInputChanged -= HandleInterfaceDigitalInputChanged;
                SetInterface(null);
            }

            if (Device?.LiveDevice != null)
            {
                IFunctionalInterface[] ifaces = _interfaceProvider.GetFunctionalInterfaces(Device.LiveDevice);
                if (ifaces != null)
                {
                    for (int i = 0; i < ifaces.Length; i++)
                    {
                        var interf = ifaces[i] as IDigitalInputInterface;
                        if (interf != null)
                        {
                            InitializeFromHardware(interf);
                            interf.DigitalInputChanged += HandleInterfaceDigitalInputChanged;

                            SetInterface(interf);

                            break;
                        }
                    }
                }
            }
        }

        private void InitializeFromHardware(IDigitalInputInterface ifc)
        {
            // The mask walks the bits from the lowest one, so input i maps to port i + 1. For
            // example, with bitmask 5 and 3 inputs, ports 1 and 3 become true and port 2 becomes
            // false.
            int mask = 1;
            for (int i = 0; i < ifc.InputCount; i++)
            {
                string portId = DryContactChangedBlock.GetDataOutPortIdentifier(i + 1);
                var port = (RuntimeDataPort<bool>)GetPort(portId);
                if (port != null)
                {
                    port.SetValueFromOwner(this, (ifc.Bitmask & mask) != 0);
                }
                else
                {
                    _portsToInitialize.Add(portId);
                }

                mask <<= 1;
            }
        }

        private void HandleInterfaceDigitalInputChanged(object sender, DigitalInputChangedEventArgs e)
        {
            // e.Index is 0-based and port numbers are 1-based. Any nonzero e.Value counts as
            // closed.
            string portId = DryContactChangedBlock.GetDataOutPortIdentifier(e.Index + 1);
            var port = (RuntimeDataPort<bool>)GetPort(portId);
            if (port != null)
            {
                port.SetValueFromOwner(this, e.Value != 0);
            }
            else
            {
                // The port does not exist yet, so its id is kept. When the port is created, it is
                // set from the interface's bitmask at that moment, not from this event's value.
                _portsToInitialize.Add(portId);
            }
        }
    }
}
