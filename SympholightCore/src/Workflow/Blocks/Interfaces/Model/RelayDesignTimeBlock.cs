/*
 * Gives a relay block two event input ports per relay, NC and NO, after the relay type's fixed
 * ports. The relay count comes from counting boolean RelayValue attributes on the target's relay
 * bus interface and is recomputed on a target change. Before a saved block loads, the count is
 * derived from the saved port count instead. The NumberOfRelays setter is the one place that
 * rebuilds the port list.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;
using System.Collections.Generic;
using Torverex.Devices.Interfaces.Relay.Topology;
using System.Linq;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    internal sealed class RelayDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        private readonly DeviceBasedDesignTimeBlockFactory _factory;
        /// <summary>
        /// Ports created by the base type; relay ports are counted past these.
        /// </summary>
        private readonly int _numberOfNonDevicePorts;
        private int _numberOfRelays;

        public RelayDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, string hardwareId, DeviceBasedDesignTimeBlockFactory factory, double posX, double posY,
             Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, RelayBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
            _factory = factory;
            _numberOfNonDevicePorts = Ports.Count;
            SetRelayCount(targetId);

        }

        public int NumberOfRelays
        {
            get
            {
                return _numberOfRelays;
            }
            private set
            {
                if (_numberOfRelays != value)
                {
                    var ports = new List<IDesignTimePort>(Ports.Where(p => !p.PortDescriptor.Identifier.StartsWith("Relay", StringComparison.Ordinal)));
                    // Keeps two existing ports per relay up to the smaller count, so going from 3
                    // relays to 1 keeps Relay1NC and Relay1NO.
                    ports.AddRange(Ports.Where(p => p.PortDescriptor.Identifier.StartsWith("Relay", StringComparison.Ordinal)).Take(2 * Math.Min(_numberOfRelays, value)));
                    var ndPorts = new List<IPortDescriptor>();
                    // Runs only when growing: going from 1 to 3 relays appends Relay2NC, Relay2NO,
                    // Relay3NC and Relay3NO.
                    for (int i = _numberOfRelays; i < value; i++)
                    {
                        ndPorts.Add(new EventInPortDescriptor("Relay" + (i + 1) + "NC", "Relay " + (i + 1) + " NC", null));
                        ndPorts.Add(new EventInPortDescriptor("Relay" + (i + 1) + "NO", "Relay " + (i + 1) + " NO", null));
                    }

                    _numberOfRelays = value;

                    ports.AddRange(CreateDesignTimePorts(ndPorts));
                    SetPorts(ports);
                }
            }
        }

        protected override void OnPreBlockLoading(IPersistentWorkflowBlock source)
        {
            base.OnPreBlockLoading(source);
            // 8 saved ports with 2 fixed ports give 3 relays, so the block's ports match the saved
            // block before loading proceeds.
            NumberOfRelays = (source.Ports.Count - _numberOfNonDevicePorts) / 2;
        }

        protected override void OnTargetIdChanged(string oldTargetId, string newTargetId)
        {
            base.OnTargetIdChanged(oldTargetId, newTargetId);

            if(_factory != null)
            {
                SetRelayCount(newTargetId);
            }
        }

        private void SetRelayCount(string targetId)
        {
            var number = 0;
            // With no relay bus interface the count stays zero and every relay port is removed.
            var relayInterface = _factory.FindBusInterface(targetId, RelayBusInterface.Type);

            if (relayInterface != null)
            {
                for (int i = 0; i < relayInterface.Attributes.Count; i++)
                {
                    var relayAttribute = relayInterface.Attributes[i] as IAttributeAccessor<bool>;
                    // Only boolean attributes whose identifier starts with RelayValue count as
                    // relays; other attributes are ignored.
                    if (relayAttribute != null && relayAttribute.Descriptor.Identifier.StartsWith("RelayValue", StringComparison.Ordinal))
                    {
                        number++;
                    }
                }

            }
            NumberOfRelays = number;
        }
    }
}
