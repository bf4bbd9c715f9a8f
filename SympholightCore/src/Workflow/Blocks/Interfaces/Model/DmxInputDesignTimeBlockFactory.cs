/*
 * Offers the DMX receive block in the designer for devices that pass IsInputDevice and creates a
 * DmxInputDesignTimeBlock bound to the chosen target and the factory's system model. When a
 * device's DMX direction attribute changes, the same check decides whether the device is added to
 * or removed from the offered targets. Each target is wrapped in a TargetInstance whose tree entry
 * is rebuilt whenever its display name changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Dmx.Topology;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
	internal sealed class DmxInputDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
	{
		/// <summary>
		/// Shared palette entry for the block, handed to the base constructor.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "Receive DMX", 100, 10, String.Empty,
					" Use this block to receive DMX values from external system and process them in the Workflow Designer.\r\n For example to map a DMX channel value to a Sequence Opacity.", true, true, false);


        public DmxInputDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver, IEnumerable<ISystemDeviceType> deviceTypes,
            IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget)
			: base(DmxInputBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
        }

		protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			// The hardware id is looked up from the target id at the moment the block is created.
			return new DmxInputDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, SystemModel, scheduleMode, scheduleInstance);
		}

		protected override bool AcceptsDevice(ISystemDevice device)
        {
            return IsInputDevice(device);
        }

		protected override void OnDeviceAttributeChanged(IAttributeAccessorBase attribute)
		{
			base.OnDeviceAttributeChanged(attribute);
			// Reference comparison: only the direction attribute descriptor itself triggers
			// re-evaluation.
			if (ReferenceEquals(attribute.Descriptor, DmxMasterBusInterface.AttributeDirection))
			{
                // The attribute's owner is cast to a bus interface to reach its device.
                var device = ((IBusInterface)attribute.Owner).Device;
			    if (IsInputDevice(device))
			    {
			        AddDevice(device);
			    }
			    else
			    {
			        RemoveDevice(((IBusInterface)attribute.Owner).Device);
			    }
			}
		}

		protected override TargetInstance GetTargetInstance(IManagedDevice managedDevice)
		{
			// Null when the managed device has no live device.
			var liveDeviceId = managedDevice.LiveDevice == null ? null : managedDevice.LiveDevice.GetIdentifierString();
			var device = managedDevice.SystemDevice;
			var child = new HierarchyElement(VisualHierarchy) { DisplayName = device.Name };
			var targetInstance = new TargetInstance(device.ID.ToString(), liveDeviceId, device.Name, device.Type.DisplayName, ManufacturedType, child, managedDevice.SystemDeviceID);
			// Subscribes so a later rename refreshes the target's tree entry.
			targetInstance.DisplayNameChanged += HandleTargetInstanceDisplayNameChanged;
			return targetInstance;
		}

        #region Private methods

        private static bool IsInputDevice(ISystemDevice device)
        {
            //Loop through the interfaces for the device
            var found = false;
            // Returns true as soon as any bus interface has a direction attribute equal to
            // DmxDirection.Output. Interfaces without the attribute are skipped, so a device with
            // none yields false.
            foreach (var deviceInterface in device.BusInterfaces)
            {
                //Check if a direction attribute exists for the device
                var directionAttribute = deviceInterface.GetAttribute(DmxMasterBusInterface.AttributeDirection);
                if (directionAttribute != null)
                {
                    // Check if this is an Output interface
                    found = directionAttribute.Value == DmxDirection.Output;
                    if (found) break;
                }
            }

            return found;
        }

		private static void HandleTargetInstanceDisplayNameChanged(object sender, ValueChangedEventArgs<string> e)
		{
			var targetInstance = (TargetInstance)sender;
			// create a new HierarchyElement to trigger the property change event
			var h = new HierarchyElement(targetInstance.TreeHierarchy)
			{
				DisplayName = e.NewValue
			};
			targetInstance.TreeHierarchy = h;
		}
		#endregion
	}
}
