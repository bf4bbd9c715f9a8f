/*
 * Creates design-time relay blocks for the workflow editor and describes each managed device as a
 * selectable target. The base factory receives the relay block type and a shared static hierarchy
 * entry, and calls GetTargetInstance and OnCreateDesignTimeBlock. Each target uses the device's
 * system ID as its target ID and, when the device is live, carries its hardware identifier. A
 * display-name handler keeps each target's tree entry labelled with the current name.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Sympholight.Devices;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
	sealed class RelayDesignTimeBlockFactory: DeviceBasedDesignTimeBlockFactory
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="devicesManager">Device manager instance required to incorporate device logic.</param>
		/// <param name="topologyObserver">
		/// Topology observer instance that observes the current state of all devices in the zenrezo infrastructure.
		/// </param>
		/// <param name="deviceTypes">All devices types currently configured in the system.</param>
		/// <param name="workflowModel">The workflow model that employs this factory.</param>
		/// <param name="synchronizationTarget">Provides synchronization capabilities.</param>
		public RelayDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, ISystemDeviceType[] deviceTypes, IDesignTimeWorkflowModel workflowModel, Torverex.Contracts.Internal.Threading.ISynchronizationTarget synchronizationTarget)
			: base(RelayBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
		{
		}

		protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			// Resolves the hardware ID from the target ID through the base class and hands this
			// factory to the new block.
			return new RelayDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), this, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
		}

		protected override TargetInstance GetTargetInstance(IManagedDevice managedDevice)
		{
			string hardwareId = null;

			// A device without a live connection produces a target whose hardware ID stays null.
			if (managedDevice.LiveDevice != null)
			{
				hardwareId = managedDevice.LiveDevice.GetIdentifierString();
			}

			var systemDevice = managedDevice.SystemDevice;
			// Each target gets its own hierarchy element built from the factory's visual hierarchy
			// and labelled with the system device name.
			var hierarchyElement = new HierarchyElement(VisualHierarchy) { DisplayName = systemDevice.Name };
			var targetInstance = new TargetInstance(systemDevice.ID.ToString(), hardwareId, systemDevice.Name, systemDevice.Type.DisplayName, ManufacturedType, hierarchyElement, managedDevice.SystemDeviceID);
			// The handler is static, so this subscription gives the target no reference back to
			// this factory.
			targetInstance.DisplayNameChanged += HandleTargetInstanceDisplayNameChanged;

			return targetInstance;
		}

		private static void HandleTargetInstanceDisplayNameChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<string> e)
		{
			var targetInstance = (TargetInstance)sender;
			// The tree entry is replaced by a new element built from the old one and carrying the
			// new name; the existing element is not renamed in place.
			var newHierarchyElement = new HierarchyElement(targetInstance.TreeHierarchy) { DisplayName = e.NewValue };

			targetInstance.TreeHierarchy = newHierarchyElement;
		}

		/// <summary>
		/// Static because it is passed in the base constructor call, where instance members cannot
		/// be used; one element is shared by all factory instances.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "Relay", 100, 6, string.Empty, "Use this block to control the relay outputs of zenrezo devices, e.g. the SYMPL relay Node.", true, true);
	}
}
