/*
 * Gives device-based factories a shared abstract type between them and
 * DeviceBasedDesignTimeBlockFactory. It overrides no member, so derived factories inherit the base
 * behaviour directly and must supply anything else the base requires.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    /// <summary>
    /// Common base for device-based factories. It adds no behaviour and only passes the arguments
    /// on.
    /// </summary>
    internal abstract class LayoutDeviceBasedDesignTimeBlockFactory : DeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// The constructor is internal and the class is abstract, so only derived factories in this
        /// assembly can create instances. Every argument goes to the base in the same order.
        /// </summary>
        internal LayoutDeviceBasedDesignTimeBlockFactory(IBlockType manufacturedType, IDevicesManager devicesManager, WorkflowShowTopologyObserver topologyObserver,
            IEnumerable<ISystemDeviceType> deviceTypes, IDesignTimeWorkflowModel workflowModel, ISynchronizationTarget synchronizationTarget,
            HierarchyElement visualHierarchy)
            : base(manufacturedType, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, visualHierarchy)
        {
        }
    }
}
