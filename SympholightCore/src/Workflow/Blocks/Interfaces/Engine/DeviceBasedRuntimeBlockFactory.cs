/*
 * Base for factories whose runtime blocks are bound to a device. The constructor checks the
 * devices manager, the design-time workflow model and the functional interface provider, and
 * throws an ArgumentException if any of them is null. It then stores the three in protected
 * fields. Derived factories use them to look up the design-time block and to hand the services to
 * the blocks they create.
 */
using System;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal abstract class DeviceBasedRuntimeBlockFactory : RuntimeBlockFactory
    {
        protected readonly IDevicesManager _devicesManager;
        protected readonly IDesignTimeWorkflowModel _designTimeWorkflow;
        protected readonly FunctionalInterfaceProvider _interfaceProvider;

        /// <summary>
        /// The block type goes to the base factory before any checks run. The three services are
        /// then checked in the order they are declared.
        /// </summary>
        protected DeviceBasedRuntimeBlockFactory(IBlockType blockType, IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider)
            : base(blockType)
        {
            if (devicesManager == null)
            {
                throw new ArgumentException("devicesManager");
            }

            if (designTimeWorkflow == null)
            {
                throw new ArgumentException("designTimeWorkflow");
            }

            if (interfaceProvider == null)
            {
                throw new ArgumentException("interfaceProvider");
            }

            _devicesManager = devicesManager;
            _designTimeWorkflow = designTimeWorkflow;
            _interfaceProvider = interfaceProvider;
        }
    }
}
