using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
	/// <summary>
	/// Represents the substraction block design time implementation.
	/// </summary>
	internal class SubstractionDesignTimeBlock : CommonMathDesignTimeBlock
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="posX"></param>
		/// <param name="posY"></param>
		/// <param name="tabView"></param>
		/// <param name="blockId"></param>
		/// <param name="scheduleMode"></param>
		/// <param name="scheduleInstance"></param>
		public SubstractionDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, SubstractionBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
		{
		}

		/// <summary>
		/// Called when a property has changed value.
		/// </summary>
		/// <param name="property">The changed value.</param>
		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			// The caption is rebuilt before the base handler runs, so it already reflects the new
			// value when listeners are notified.
			this.UpdateTargetDisplayName(this.GatherInputValues());
			base.OnPropertyChanged(property);
		}

		/// <summary>
		/// Called when the property <see cref="IDesignTimeInterchangeableInput.ContentType"/> gets changed.
		/// </summary>
		/// <param name="interchangeableInput">The interchangeable input.</param>
		/// <param name="oldContent">The old content.</param>
		protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
		{
			// The base handler runs first so the swapped input content is in place before the
			// values are gathered again.
			base.OnInterchangeableInputTypeChanged(interchangeableInput, oldContent);
			this.UpdateTargetDisplayName(this.GatherInputValues());
		}

		/// <summary>
		/// Called when a port value has changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void HandlePortValueChanged(object sender, ValueChangedEventArgs<object> e)
		{
			// Any port change only refreshes the caption; the base handler is not called here.
			this.UpdateTargetDisplayName(this.GatherInputValues());
		}

		/// <summary>
		/// Helper method to update the block display text on input/property changes.
		/// </summary>
		/// <param name="gatherInputValues">Current block input values.</param>
		private void UpdateTargetDisplayName(List<double> gatherInputValues)
		{
			// A null or empty list leaves the previous caption in place rather than blanking it.
			if (gatherInputValues != null && gatherInputValues.Count > 0)
			{
				string displayName = string.Empty;
				// Values are joined left to right with " - " and nothing after the last one, e.g.
				// 10, 3 and 2 give "10 - 3 - 2".
				for (int i = 0; i < gatherInputValues.Count; i++)
				{
					displayName += i == gatherInputValues.Count - 1
						? string.Format("{0}", gatherInputValues[i])
						: string.Format("{0} - ", gatherInputValues[i]);
				}

				this.TargetDisplayName = displayName;
			}
		}
	}

	/// <summary>
	/// A factory to create <see cref="SubstractionDesignTimeBlock"/>s.
	/// </summary>
	internal class SubstractionDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		/// <summary>
		/// The palette entry sits in the "Math" group; the numbers are passed through to the
		/// hierarchy as they stand.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement =
			new HierarchyElement("Math", "Subtraction", 40, 6, string.Empty,
				"Use this block to subtract two or more values.",
				 true, true, false);

		/// <summary>
		/// A singleton instance.
		/// </summary>
		public static SubstractionDesignTimeBlockFactory Instance =
			new SubstractionDesignTimeBlockFactory();

		/// <summary>
		/// Construct the one and only instance.
		/// </summary>
		public SubstractionDesignTimeBlockFactory()
			: base(SubstractionBlock.Type, _hierarchyElement)
		{
		}

		/// <summary>
		/// <para>Returns whether this block will create instance-based blocks.</para>
		/// <para>If they should only be used in advanced mode, then this property must report false.</para>
		/// </summary>
		public override bool CreatesInstanceBasedBlocks
		{
			get
			{
				// Always false, so the factory never reports that it creates instance-based
				// blocks.
				return false;
			}
		}

		/// <summary>
		/// Creates the design time block.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="blockId">The block identifier.</param>
		/// <param name="posX">The position X.</param>
		/// <param name="posY">The position Y.</param>
		/// <param name="tabView">The tab view.</param>
		/// <param name="scheduleMode"></param>
		/// <param name="scheduleInstance"></param>
		/// <returns></returns>
		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX,
			double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
		{
			// The targetId argument is not used when building the block.
			return new SubstractionDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
		}
	}
}
