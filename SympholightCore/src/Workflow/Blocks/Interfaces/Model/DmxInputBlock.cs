/*
 * Builds the descriptors for the DMX-receiving block type once, in a static constructor: a
 * design-time-only property for the number of output ports, the enable ports shared with
 * deactivatable blocks, and the device-based block type that combines them.
 */
using System;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    /// <summary>
    /// This class holds descriptions of this block. The description includes what inputs and outputs it has, the block display name, and the block to be added to the toolbox
    /// </summary>
    internal static class DmxInputBlock
        {
            public static readonly IBlockType Type;
            public static readonly Int64BlockPropertyDescriptor PropertyNumberOfOutputPorts;

            static DmxInputBlock()
            {
                // The port count starts at 1 and is marked for design-time access only.
                PropertyNumberOfOutputPorts = new Int64BlockPropertyDescriptor("NumberOfOutputPorts", "Number Of Output Ports", 1L,
                    WorkflowPropertyAccess.DesignTimeOnly,
                    "The number of output ports, that can be configured and mapped to DMX channels.", null);
                // Declares the allowed range as 1 to Int64.MaxValue, so zero or negative port
                // counts fall outside it.
                PropertyNumberOfOutputPorts.AddAttributes(new BlockPropertyValueRangeAttribute(1L, Int64.MaxValue));
                IPortDescriptor[] ports = new[] {DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled};
                BlockPropertyDescriptor[] properties = {PropertyNumberOfOutputPorts};
                // Type is assigned last so that it receives the descriptor with its range
                // attribute already attached.
                Type = new DeviceBasedBlockType("DmxInput", "Receive DMX", false, ports, properties, null);
            }
        }
    }
