#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

#endregion

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    #region Imports

    #endregion

    /// <summary>
    /// Represents the factory for creating <see cref="DeviceAccessDesignTimeBlock"/> elements.
    /// </summary>
    internal sealed class DeviceAccessDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        #region Fields and Properties

        /// <summary>
        /// Static so it can be passed to the base constructor before any instance field exists;
        /// every factory instance shares this one hierarchy element.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", "Observe Controller", 100, 8, "",
            "Use this block to control and fetch information from e:net devices.", true, true);

        /// <summary>
        /// Keyed by system device type. Filled once in the constructor and never changed
        /// afterwards, so lookups need no synchronization.
        /// </summary>
        private readonly Dictionary<ISystemDeviceType, Type> _deviceConfigurationTypeMapping;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAccessDesignTimeBlockFactory"/> class.
        /// </summary>
        /// <param name="devicesManager">Manages the physical e:net devices.</param>
        /// <param name="topologyObserver">Observes the workflow model.</param>
        /// <param name="workflowModel">Provides access to the workflow model.</param>
        /// <param name="synchronizationTarget">Synchronizes the execution of operations.</param>
        public DeviceAccessDesignTimeBlockFactory(IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver,
            IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget)
            : base(DeviceAccessBlock.Type, devicesManager, topologyObserver, GetSupportedTypes(), workflowModel, synchronizationTarget,
                _hierarchyElement)
        {
            // Built after the base constructor has run. The base constructor already adds devices
            // and subscribes to events, so nothing reached from it may read this mapping.
            _deviceConfigurationTypeMapping = GetTypeMapping();
        }

        #endregion

        /// <summary>
        /// Gets the device configuration type for the device with the given ID.
        /// </summary>
        /// <param name="targetId">The device ID.</param>
        /// <returns>Returns the configuration type, or <c>null</c> if the device or its type is unknown.</returns>
        public Type GetDeviceConfigurationTypeForTarget(string targetId)
        {
            // The lookup only covers devices this factory has accepted. A device of an unsupported
            // type, or one not yet added, yields null here.
            ISystemDevice systemDevice = GetSystemDevice(targetId);
            Type configurationType;
            // A device without a type, or with a type that has no mapping, falls through to null
            // instead of throwing.
            if (systemDevice?.Type != null && _deviceConfigurationTypeMapping.TryGetValue(systemDevice.Type, out configurationType))
            {
                return configurationType;
            }
            return null;
        }

        #region Implementation of IDesignTimeBlockFactory

        /// <summary>
        /// Creates the <see cref="DeviceAccessDesignTimeBlock"/> element.
        /// </summary>
        /// <param name="owner">The workflow model.</param>
        /// <param name="targetId">The target id.</param>
        /// <param name="posX">The x position location.</param>
        /// <param name="posY">The y position location.</param>
        /// <param name="tabView">The ID of the tab view.</param>
        /// <param name="blockId">An optional block instance id.</param>
        /// <param name="scheduleMode">The schedule mode.</param>
        /// <param name="scheduleInstance">The block ID of the schedule block.</param>
        /// <returns>Returns an instance of the <see cref="DeviceAccessDesignTimeBlock"/> class.</returns>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            IDesignTimeBlock result = base.CreateDesignTimeBlock(owner, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
            if (result != null)
            {
                // Overrides the display name that the base set from the device type, so every
                // block from this factory shows the generic block type name.
                result.DisplayName = DeviceAccessBlock.Type.DisplayName;
            }
            return result;
        }

        #endregion

        #region DeviceBasedDesignTimeBlockFactory Members

        /// <summary>
        /// Called for the <see cref="DeviceBasedDesignTimeBlockFactory.CreateDesignTimeBlock"/> operation.
        /// </summary>
        /// <param name="owner">The workflow model.</param>
        /// <param name="targetId">The target id.</param>
        /// <param name="posX">The x position location.</param>
        /// <param name="posY">The y position location.</param>
        /// <param name="tabView">The ID of the tab view.</param>
        /// <param name="blockId">An optional block instance id.</param>
        /// <param name="scheduleMode">The schedule mode.</param>
        /// <param name="scheduleInstance">The block ID of the schedule block.</param>
        /// <returns>Returns an instance of the <see cref="DeviceAccessDesignTimeBlock"/> class.</returns>
        protected override IDesignTimeBlock OnCreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // The hardware id is read once, at creation time. It is null when the device is
            // offline, and later connections update it through the base class.
            return new DeviceAccessDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), this, posX, posY,
                tabView, blockId, scheduleMode, scheduleInstance);
        }

        /// <summary>
        /// Unlike the base version, this does not fall back to the block type name when the device
        /// name is null, so the tree node and target name may be null.
        /// </summary>
        protected override TargetInstance GetTargetInstance(IManagedDevice managedDevice)
        {
            string hardwareId = null;
            if (managedDevice.LiveDevice != null)
            {
                hardwareId = managedDevice.LiveDevice.GetIdentifierString();
            }
            ISystemDevice systemDevice = managedDevice.SystemDevice;
            HierarchyElement treeHierarchy = new HierarchyElement(VisualHierarchy)
            {
                DisplayName = systemDevice.Name
            };
            TargetInstance result = new TargetInstance(systemDevice.ID.ToString(), hardwareId, systemDevice.Name, systemDevice.Type.DisplayName,
                ManufacturedType, treeHierarchy, managedDevice.SystemDeviceID);

            // Each target instance gets its own tree node copy. The handler swaps in a new node on
            // rename, so the shared visual hierarchy is never mutated.
            result.DisplayNameChanged += HandleTargetInstanceDisplayNameChanged;

            return result;
        }

        /// <summary>
        /// Replaces the tree node with a copy instead of editing it in place, because the node may
        /// still be the instance handed to the tree view.
        /// </summary>
        private static void HandleTargetInstanceDisplayNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // The cast is safe only because this handler is attached to TargetInstance events and
            // nowhere else.
            TargetInstance targetInstance = (TargetInstance) sender;
            targetInstance.TreeHierarchy = new HierarchyElement(targetInstance.TreeHierarchy)
            {
                DisplayName = e.NewValue
            };
        }

        #endregion

        #region Misc

        /// <summary>
        /// Collects every public static field of both type catalogs whose field type is a system
        /// device type. Null fields are dropped by OfType. A newly added catalog field is picked up
        /// automatically.
        /// </summary>
        private static IEnumerable<ISystemDeviceType> GetSupportedTypes()
        {
            List<ISystemDeviceType> result = new List<ISystemDeviceType>();
            result.AddRange(
                typeof (LegacyENetControllerTypes).GetFields(BindingFlags.Static | BindingFlags.Public)
                    .Where(t => typeof (ISystemDeviceType).IsAssignableFrom(t.FieldType))
                    .Select(f => f.GetValue(null))
                    .OfType<ISystemDeviceType>());
            result.AddRange(
                typeof (SymplNodeTypes).GetFields(BindingFlags.Static | BindingFlags.Public)
                    .Where(t => typeof (ISystemDeviceType).IsAssignableFrom(t.FieldType))
                    .Select(f => f.GetValue(null))
                    .OfType<ISystemDeviceType>());
            return result;
        }

        /// <summary>
        /// This must cover the same fields that GetSupportedTypes returns. Any supported type
        /// missing from the mapping makes GetDeviceConfigurationTypeForTarget return null for it.
        /// </summary>
        private static Dictionary<ISystemDeviceType, Type> GetTypeMapping()
        {
            var result = new Dictionary<ISystemDeviceType, Type>();
            var legacyEnetDevices = typeof (LegacyENetControllerTypes).GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(t => typeof (ISystemDeviceType).IsAssignableFrom(t.FieldType)).Select(f => f.GetValue(null))
                .OfType<ISystemDeviceType>();
            foreach (var legacyEnetDevice in legacyEnetDevices)
            {

                // Every legacy type first gets the legacy configuration. One exception is
                // overwritten below.
                result[legacyEnetDevice] = typeof (ENet2DeviceConfigurationLegacy);
            }

            // Must run after the loop above, or the loop would replace this entry with the legacy
            // configuration.
            result[LegacyENetControllerTypes.ButlerClassic] = typeof (ENet1DeviceConfiguration);

            var symplDevices = typeof (SymplNodeTypes).GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(t => typeof (ISystemDeviceType).IsAssignableFrom(t.FieldType)).Select(f => f.GetValue(null))
                .OfType<ISystemDeviceType>();
            foreach (var symplDevice in symplDevices)
            {
                // Only the hardware types listed below get the Pro configuration. Any other
                // result, including an unmatched type, falls to the default case.
                SymplHardwareType symplHardwareType =
                    ENetDeviceTypeMappings.FindSymplHardwareType(symplDevice);
                switch (symplHardwareType)
                {
                    // Apotheke, ApothekePlus and ApothekePro2 name the Pro hardware in another version;
                    // this version's SymplHardwareType has DmxPro, the type that 025's configuration table
                    // (ENet2DeviceConfigurationSympl) gives the Pro configuration.
                    case SymplHardwareType.DmxPro:
                        result[symplDevice] = typeof(ENet2DeviceConfigurationSymplPro);
                        break;
                    default:
                        result[symplDevice] = typeof(ENet2DeviceConfigurationSympl);
                        break;
                }
            }

            return result;
        }


        #endregion
    }
}
