/*
 * Singleton factory that registers the AND block type under a "Logic" hierarchy entry and creates
 * AndDesignTimeBlock instances, ignoring the target id because its blocks are not instance-based.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal sealed class AndDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		private AndDesignTimeBlockFactory() : base(AndBlock.Type, _hierarchyElement)
		{
		}

		public override Boolean CreatesInstanceBasedBlocks
		{
			get
			{
				return false;
			}
		}

		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, String targetId, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			return new AndDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
		}

		/// <summary>
		/// This field must be initialized before Instance. Static initializers run in textual
		/// order, so moving Instance above this line would pass null to the base constructor.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Logic", "AND", 60, 2, String.Empty, "Use this block if you want to combine two or more conditions:\r\n only if all inputs are true, the output will be true.", true, true, false );

		public static AndDesignTimeBlockFactory Instance = new AndDesignTimeBlockFactory();
	}
}
