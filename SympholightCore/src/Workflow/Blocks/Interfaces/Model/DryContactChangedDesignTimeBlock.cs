/*
 * Gives a dry contact block one boolean output per digital input interface of its target device,
 * numbered from 1. The count of created outputs is kept so a target change can reuse ports already
 * present, drop the surplus or append missing ones, and then rebuild the port list in one SetPorts
 * call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
	internal sealed class DryContactChangedDesignTimeBlock : TargetBasedDesignTimeBlock
	{
        #region Fields
        private readonly DeviceBasedDesignTimeBlockFactory _factory;
        /// <summary>
        /// Number of DryContact ports currently on the block; stays zero when the target had no
        /// digital input interfaces.
        /// </summary>
        private Int32 _inputsCreated;
	    #endregion

		public DryContactChangedDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, string hardwareId, DeviceBasedDesignTimeBlockFactory factory, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, DryContactChangedBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
            _factory = factory;

            var interfaces = _factory.GetInterfaces(targetId, DigitalInputBusInterface.Type);
            // A null interface list and an empty one both leave the block without dry contact
            // ports.
            if (interfaces?.Count > 0)
            {
                List<IPortDescriptor> newPorts = new List<IPortDescriptor>(interfaces.Count);
                for (int i = 1; i <= interfaces.Count; i++)
                {
                    newPorts.Add(DryContactChangedBlock.GetDataOutPortDescriptor(i));
                }
                List<IDesignTimePort> ports = CreateDesignTimePorts(newPorts);
                AddPorts(ports);
                _inputsCreated = interfaces.Count;
            }
		}

		#region TargetBasedDesignTimeBlock Overrides

		protected override void OnTargetIdChanged(string oldTargetId, string newTargetId)
		{
			base.OnTargetIdChanged(oldTargetId, newTargetId);

            if (_factory != null)
            {
                // remove existing input ports
                List<IDesignTimePort> ports = new List<IDesignTimePort>(Ports.Where(p => !p.PortDescriptor.Identifier.StartsWith("DryContact", StringComparison.Ordinal)));

                ReadOnlyCollection<IBusInterface> interfaces = _factory.GetInterfaces(newTargetId, DigitalInputBusInterface.Type);
                if (interfaces != null)
                {
                    int cnt = interfaces.Count;
                    // Reuses existing ports up to the new count: with 4 created and 2 interfaces
                    // on the new target, DryContact1 and DryContact2 stay and 3 and 4 are dropped.
                    ports.AddRange(Ports.Where(p => p.PortDescriptor.Identifier.StartsWith("DryContact", StringComparison.Ordinal)).Take(Math.Min(_inputsCreated, cnt)));
                    if (_inputsCreated < cnt)
                    {
                        List<IPortDescriptor> newPorts = new List<IPortDescriptor>();
                        // Going from 2 to 4 interfaces keeps the first two ports and appends
                        // DryContact3 and DryContact4.
                        for (int i = _inputsCreated+1; i <= cnt; i++)
                        {
                            newPorts.Add(DryContactChangedBlock.GetDataOutPortDescriptor(i));
                        }
                        ports.AddRange(CreateDesignTimePorts(newPorts));
                    }
                    _inputsCreated = cnt;
                }
                else
                {
                    // Without an interface list every dry contact port is dropped.
                    _inputsCreated = 0;
                }

                // set the ports to new block
                SetPorts(ports);
            }
        }
		#endregion
	}
}
