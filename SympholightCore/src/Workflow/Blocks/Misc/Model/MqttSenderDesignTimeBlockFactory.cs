/*
 * Supplies one shared factory for the MQTT sender block type, which pairs that type with a
 * hierarchy entry. The constructor is private, so callers reach the factory through Instance. Each
 * CreateDesignTimeBlock call returns a new MqttSenderDesignTimeBlock built from the owner,
 * position, tab view, block id and schedule settings. The targetId argument is not passed on.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	public class MqttSenderDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
			"Interface", 
			"Send MQTT (Experimental)", 
			115, 
			4, 
			string.Empty,
			"The block sends values to the internal MQTT broker. This is a experimental feature which will be removed in future versions. Please do not use in productive environments.",
			true,
			true,
			false);

		public static MqttSenderDesignTimeBlockFactory Instance = new MqttSenderDesignTimeBlockFactory();

		private MqttSenderDesignTimeBlockFactory()
			: base(MqttSenderBlock.Type, _hierarchyElement)
		{
		}

		public override bool CreatesInstanceBasedBlocks => false;
		
		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			return new MqttSenderDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
		}
	}
}
