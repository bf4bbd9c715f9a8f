/*
 * Turns DMX frames received from a device's DMX interface into values on the block's data output
 * ports. The interface event queues each frame inside ExecuteAtomicaly, drops the oldest frame
 * beyond 100 and asks the owner workflow to schedule the block. RunInternal then drains the queue.
 * For each frame it writes one selected byte to every port added after construction, using a pair
 * of properties per port to pick the channel and the byte. GetDevice rebinds the handler and
 * empties the queue when the target, its validity or the live device changes, so frames from a
 * previous device are discarded.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Model.Blocks;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal sealed class DmxInputRuntimeBlock : InterfaceBasedRuntimeBlock<IDmxInterface>
    {
        /// <summary>
        /// These counts are taken at construction and act as a baseline. Ports and properties added
        /// later are the configurable mapping entries.
        /// </summary>
        private readonly int _numberOfProperties;
        /// <summary>
        /// Once a 101st frame is queued, the oldest one is removed, so at most 100 frames wait at a
        /// time.
        /// </summary>
        private const int MaxQueueSize = 100;
        private readonly int _numberOfPorts;
        private readonly Queue<DmxDataReceivedEventArgs> _dmxInputQueue;

        public DmxInputRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType blockType, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<IDmxInterface> interfaceRepository, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, interfaceProvider, interfaceRepository, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _dmxInputQueue = new Queue<DmxDataReceivedEventArgs>();

            GetDevice();

            // Each port at index i at or above this baseline is one mapping entry, paired with two
            // properties.
            _numberOfPorts = Ports.Count;
            _numberOfProperties = Properties.Count;
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            bool executed = false;
            waitingForBlocks = null;

            int dmxInputValuesCount = 0;
            // The count is read inside the lock because the event handler writes to the queue. The
            // loop refreshes the count after each dequeue, so frames that arrive during the run
            // are handled in the same run.
            ExecuteAtomicaly(() => { dmxInputValuesCount = _dmxInputQueue.Count; });

            while (dmxInputValuesCount > 0)
            {
                executed = true;
                DmxDataReceivedEventArgs currentInputSet = null;
                ExecuteAtomicaly(() =>
                {
                    currentInputSet = _dmxInputQueue.Dequeue();
                    dmxInputValuesCount = _dmxInputQueue.Count;
                });

                // Every added port needs exactly two added properties. For example, with 2 base
                // ports, 4 ports now, 1 base property and 5 properties now, 2 × 2 equals 5 − 1 and
                // the check passes. On a mismatch, the frame just dequeued is not applied and any
                // remaining frames stay queued.
                if (((Ports.Count - _numberOfPorts) * 2) != (Properties.Count - _numberOfProperties))
                {
                    return false;
                }

                for (int i = _numberOfPorts; i < Ports.Count; i++)
                {
                    var dataPort = Ports[i] as RuntimeDataPort;
                    // The channel property is at (i − _numberOfPorts) × 2 and the byte-index
                    // property comes right after it. For example, with _numberOfPorts 3, port 4
                    // reads properties 2 and 3.
                    var channelProperty = Properties[(i - _numberOfPorts) * 2] as RuntimeBlockProperty<long>;
                    var byteIndexProperty = Properties[(i - _numberOfPorts) * 2 + 1] as RuntimeBlockProperty<long>;
                    if (dataPort != null && channelProperty != null && byteIndexProperty != null)
                    {
                        long portNumber = channelProperty.Value;
                        long index = byteIndexProperty.Value;
                        // The channel is 1-based while PortIndex is 0-based, so channel 1 matches
                        // PortIndex 0. The byte index must lie within ValidLength, not only within
                        // Data.
                        if (portNumber == currentInputSet.PortIndex + 1 && index >= 0 && index < currentInputSet.ValidLength)
                        {
                            byte val = currentInputSet.Data[index];
                            // Only ports typed as Int64 receive the byte. Ports of any other type
                            // are left unchanged.
                            if (dataPort.DataType == Int64BlockProperty.Type)
                            {
                                var port = (RuntimeDataPort<long>)dataPort;
                                port.SetValueFromOwner(this, val);
                            }
                        }
                    }
                }
            }

            // True whenever at least one frame was dequeued, even if no port matched it.
            return executed;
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
            else
            {
                // When the target becomes invalid, the interface is unbound and queued frames are
                // dropped, so stale input is not replayed later.
                SetInterface(null);
                ExecuteAtomicaly(() => { _dmxInputQueue.Clear(); });
            }
        }

        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            base.OnLiveDeviceChanged(oldDevice, newDevice);

            GetDevice();
        }

        protected override void OnInterfaceAdded(IDmxInterface ifc)
        {
            base.OnInterfaceAdded(ifc);

            ifc.DmxDataReceived += HandleInterfaceDmxDataReceived;
        }

        protected override void OnInterfaceRemoved(IDmxInterface ifc)
        {
            base.OnInterfaceRemoved(ifc);

            ifc.DmxDataReceived -= HandleInterfaceDmxDataReceived;
        }

        /// <summary>
        /// Detaches from the current interface and clears the queue before looking for a new one.
        /// Without this, frames from the old device could be applied after the switch.
        /// </summary>
        private void GetDevice()
        {
            if (Interface != null)
            {
                Interface.DmxDataReceived -= HandleInterfaceDmxDataReceived;
                SetInterface(null);
            }

            ExecuteAtomicaly(() => { _dmxInputQueue.Clear(); });

            if (Device?.LiveDevice != null)
            {
                IFunctionalInterface[] ifaces = _interfaceProvider.GetFunctionalInterfaces(Device.LiveDevice);
                if (ifaces != null)
                {
                    for (int i = 0; i < ifaces.Length; i++)
                    {
                        // Only the first interface of the Torverex DMX/RDM type is bound; any
                        // others on the device are ignored.
                        var interf = ifaces[i] as ITorverexDmxRdmInterface;
                        if (interf != null)
                        {
                            interf.DmxDataReceived += HandleInterfaceDmxDataReceived;
                            SetInterface(interf);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The queue is shared with RunInternal, so it is touched only inside ExecuteAtomicaly.
        /// Scheduling happens after the enqueue, so the run can see the new frame.
        /// </summary>
        private void HandleInterfaceDmxDataReceived(object sender, DmxDataReceivedEventArgs e)
        {
            ExecuteAtomicaly(() =>
            {
                _dmxInputQueue.Enqueue(e);
                if (_dmxInputQueue.Count > MaxQueueSize)
                {
                    _dmxInputQueue.Dequeue();
                }
            });
            Owner.ScheduleBlock(this);
        }
    }
}
