/*
 * Drives a device's relays from event input ports. Each port whose identifier ends in "NC" or "NO"
 * maps to a mask and value pair for SetHardwareRelays: NC clears the relay's bit and NO sets it.
 * An event that fires while no interface is bound, or while a connection-based interface is
 * disconnected, is stored; only the latest event per relay index is kept. SetInitialState replays
 * the stored events when the interface is bound again or reconnects. Changes to the target or its
 * validity rebind the interface.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class RelayRuntimeBlock : InterfaceBasedRuntimeBlock<IRelayInterface>
    {
        /// <summary>
        /// Keyed by port descriptor. Item1 is the mask of relays to change and Item2 holds their
        /// new bit values.
        /// </summary>
        private readonly Dictionary<IPortDescriptor, Tuple<uint, uint>> _portAction;
        private readonly List<RuntimeEventInPort> _inPortsFiredWhileOffline;

        public RelayRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<IRelayInterface> interfaceRepository, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, RelayBlock.Type, devicesManager, interfaceProvider, interfaceRepository, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _portAction = new Dictionary<IPortDescriptor, Tuple<uint, uint>>();
            _inPortsFiredWhileOffline = new List<RuntimeEventInPort>();

            GetRelayDevice();
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            bool executed = false;
            waitingForBlocks = null;

            var infEvent = initiator as RuntimeEventInPort;
            if (infEvent != null)
            {
                executed = true;
                // An interface that is not connection-based counts as always connected.
                var connIfc = Interface?.LiveInterface as IConnectionBasedLiveInterface;
                if (Interface != null && (connIfc == null || connIfc.IsConnected))
                {
                    // Events from ports with no mapping, meaning identifiers that end in neither
                    // NC nor NO, are ignored.
                    if (_portAction.TryGetValue(infEvent.PortDescriptor, out var action))
                    {
                        Interface.SetHardwareRelays(action.Item1, action.Item2);
                    }
                }
                else
                {
                    // Any earlier offline event for the same relay index is dropped before the new
                    // one is added. For example, NC then NO on relay 2 leaves only the NO event to
                    // replay.
                    var index = GetIndexStringFromPortIdentifier(infEvent.PortDescriptor.Identifier);
                    for (int i = _inPortsFiredWhileOffline.Count - 1; i >= 0; i--)
                    {
                        var currentIndex = GetIndexStringFromPortIdentifier(_inPortsFiredWhileOffline[i].PortDescriptor.Identifier);
                        if (index == currentIndex)
                        {
                            _inPortsFiredWhileOffline.RemoveAt(i);
                        }
                    }

                    _inPortsFiredWhileOffline.Add(infEvent);
                }
            }
            else if (initiatorDescriptor == DeactivatableBlock.Enable ||
                    initiatorDescriptor == DeactivatableBlock.IsEnabled)
            {
                executed = true;
            }

            return executed;
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);

            // GetRelayDevice only sets an interface when it finds one. Clearing first stops the
            // old device's interface from staying bound when the new target has no relay
            // interface.
            SetInterface(null);
            GetRelayDevice();
            SetInitialState();
        }

        protected override void OnIsTargetValidChanged(bool isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);

            if (isTargetValid)
            {
                GetRelayDevice();
                SetInitialState();
            }
            else
            {
                SetInterface(null);
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);
            var identifier = port.PortDescriptor.Identifier;
            if (identifier.EndsWith("NC", StringComparison.Ordinal))
            {
                var index = GetIndexStringFromPortIdentifier(identifier);
                int portNum = int.Parse(index) - 1;
                // For index text "3", portNum is 2, the mask is 4 and the value is 0, which opens
                // the normally-closed side. Add throws if the same descriptor is mapped twice.
                _portAction.Add(port.PortDescriptor, new Tuple<uint, uint>((uint)1 << portNum, 0u));
            }
            else if (identifier.EndsWith("NO", StringComparison.Ordinal))
            {
                var index = GetIndexStringFromPortIdentifier(identifier);
                int portNum = int.Parse(index) - 1;
                // For index text "3", both the mask and the value are 4, which sets relay 3's bit.
                _portAction.Add(port.PortDescriptor, new Tuple<uint, uint>((uint)1 << portNum, (uint)1 << portNum));
            }
        }

        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);

            _portAction.Remove(port.PortDescriptor);
        }

        protected override void OnInterfaceConnected(IRelayInterface ifc)
        {
            base.OnInterfaceConnected(ifc);
            // After a reconnect, the events stored while the device was offline are sent to the
            // hardware.
            SetInitialState();
        }

        /// <summary>
        /// Binds the first relay interface on the live device. If none is found, whatever interface
        /// is already bound stays in place.
        /// </summary>
        private void GetRelayDevice()
        {
            if (Device?.LiveDevice != null)
            {
                IFunctionalInterface[] ifaces = _interfaceProvider.GetFunctionalInterfaces(Device.LiveDevice);
                if (ifaces != null)
                {
                    for (int i = 0; i < ifaces.Length; i++)
                    {
                        var interf = ifaces[i] as IRelayInterface;
                        if (interf != null)
                        {
                            SetInterface(interf);
                            break;
                        }
                    }
                }
            }
        }

        private void SetInitialState()
        {
            if (Interface != null)
            {
                // Events are replayed in the order they arrived, then the store is emptied. If no
                // interface is bound, they stay stored for the next attempt.
                foreach (var infEvent in _inPortsFiredWhileOffline)
                {
                    if (_portAction.TryGetValue(infEvent.PortDescriptor, out var action))
                    {
                        Interface.SetHardwareRelays(action.Item1, action.Item2);
                    }
                }

                _inPortsFiredWhileOffline.Clear();
            }
        }

        /// <summary>
        /// Drops the two-character NC or NO suffix and then the first five characters. For example,
        /// a seven-character identifier yields one digit. Shorter identifiers make Substring throw.
        /// </summary>
        private static string GetIndexStringFromPortIdentifier(string identifier)
        {
            var trailingRemovedString = identifier.Substring(0, identifier.Length - 2);
            return trailingRemovedString.Substring(5);
        }
    }
}
