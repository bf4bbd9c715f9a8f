/*
 * Builds Dry Contact design-time blocks for the device types handed in by the caller. The
 * constructor registers the block type and a shared catalogue entry with the device-based base
 * factory. Each create request then becomes a new block that holds a reference back to this
 * factory.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
	/// <summary>
	/// Offers the Dry Contact block for the supported device types. The block reads the input count
	/// through this factory.
	/// </summary>
	internal sealed class DryContactChangedDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
	{
        /// <summary>
        /// Static, so every instance of this factory shares the same catalogue entry, including its
        /// category, display name and description text.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "Dry Contact", 100, 4, String.Empty,
                    "Use this block to receive dry contact triggers from, e.g. the Butler XT2.", true, true, false);

		/// <summary>
		/// Passes the caller's device types through unchanged and does no filtering of its own.
		/// </summary>
		public DryContactChangedDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes,
            IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget)
			: base(DryContactChangedBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
		}

		/// <summary>
		/// The hardware ID is looked up from the target when the block is created. Position, tab,
		/// block ID and schedule settings pass through unchanged.
		/// </summary>
		protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
            // The factory passes itself in, so the block can look up the digital input interfaces
            // whenever its target changes.
            return new DryContactChangedDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), this, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
		}
	}
}
