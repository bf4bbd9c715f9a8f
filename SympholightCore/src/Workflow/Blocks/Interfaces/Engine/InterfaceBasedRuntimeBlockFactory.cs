/*
 * Adds a repository of functional interfaces of type TInterfaceType on top of the device-based
 * factory. Derived factories pass it on to the blocks they create. The generic constraint limits
 * the type argument to functional interfaces.
 */
using System;

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal abstract class InterfaceBasedRuntimeBlockFactory<TInterfaceType> : DeviceBasedRuntimeBlockFactory where TInterfaceType : IFunctionalInterface
    {
        protected readonly IFunctionalInterfaceRepository<TInterfaceType> _interfaceRepository;

        protected InterfaceBasedRuntimeBlockFactory(IBlockType blockType, IDevicesManager devicesManager, IDesignTimeWorkflowModel designTimeWorkflow, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<TInterfaceType> interfaceRepository)
            : base(blockType, devicesManager, designTimeWorkflow, interfaceProvider)
        {
            // The base constructor's checks run first, so a null service there is reported before
            // a null repository. The repository check throws ArgumentNullException.
            if (interfaceRepository == null)
            {
                throw new ArgumentNullException("interfaceRepository");
            }

            _interfaceRepository = interfaceRepository;
        }
    }
}
