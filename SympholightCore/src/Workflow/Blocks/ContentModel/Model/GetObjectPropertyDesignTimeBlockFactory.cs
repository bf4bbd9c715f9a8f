/*
 * Registers the design-time factory for the "Get Property" block. The private constructor gives
 * the base factory GetObjectPropertyBlock.Type and a static palette entry. The single public
 * Instance is the only object built, and CreateDesignTimeBlock creates
 * GetObjectPropertyDesignTimeBlock instances.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.ContentModel.Model
{
	#region Factory

	internal sealed class GetObjectPropertyDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		//
		// Core
		//

		#region Constructors

		private GetObjectPropertyDesignTimeBlockFactory() : base(GetObjectPropertyBlock.Type, _hierarchyElement)
		{
		}

		#endregion

		#region Public methods

		public override bool CreatesInstanceBasedBlocks
		{
			get { return false; }
		}

		#endregion

		#region Protected methods

		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			// targetId is not passed on; the block receives every other argument unchanged.
			return new GetObjectPropertyDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The first argument reuses the Object identifier constant as the palette text. This field
		/// must stay above Instance, because static initializers run in textual order and the
		/// constructor reads it.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(GetObjectPropertyBlock.PropertyIdentifierObject, "Get Property",
			120, 2, string.Empty,
			" Use this block if you want to get the value of an object.\r\n An object can for example be an opacity value of an effect or the master fader.",
			true, true);

		#endregion

		#region Public properties

		public static GetObjectPropertyDesignTimeBlockFactory Instance = new GetObjectPropertyDesignTimeBlockFactory();

		#endregion
	}

	#endregion
}
