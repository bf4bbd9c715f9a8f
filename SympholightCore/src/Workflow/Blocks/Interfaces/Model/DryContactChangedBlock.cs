/*
 * Defines the dry contact block type, which declares no fixed ports, and builds its numbered
 * boolean output ports on demand. Index 3, for example, gives identifier DryContact3 and display
 * name Dry Contact 3.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
	internal static class DryContactChangedBlock
	{
		public const String DataOutPortIdentifierPrefix = "DryContact";

        public static readonly IBlockType Type;

        /// <summary>
        /// Initializes the types of the <see cref="DryContactChangedBlock"/> class.
        /// </summary>
        static DryContactChangedBlock()
		{
            Type = new DeviceBasedBlockType("DryContactChanged", "Dry Contact", false, null, null, null);
        }

        public static String GetDataOutPortIdentifier(Int32 index)
        {
            return DataOutPortIdentifierPrefix + index;
        }

        public static BoolPortDescriptor GetDataOutPortDescriptor(Int32 index)
        {
            BoolPortDescriptor desc = new BoolPortDescriptor(GetDataOutPortIdentifier(index), "Dry Contact " + index,
                PortDirection.Out, AllowedPortModes.Active, null, 1, 1);
            // Marks the port to push its value again when resuming after a pause.
            desc.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));
            return desc;
        }
	}
}
