/*
 * Declares the relay block type with DeactivatableBlock's enable and is-enabled ports as its fixed
 * ports; relay ports are added by the design-time block.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    internal static class RelayBlock
    {
        public static readonly IBlockType Type;

        static RelayBlock()
        {
            var ports = new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled };
            Type = new DeviceBasedBlockType("Relay", "Relay", false, ports, null, null);
        }
    }
}
