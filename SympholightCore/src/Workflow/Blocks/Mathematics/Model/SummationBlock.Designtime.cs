using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
	/// <summary>
	/// Represents the summation block design time implementation.
	/// </summary>
	internal class SummationDesignTimeBlock : CommonMathDesignTimeBlock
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
		public SummationDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView,
			Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, SummationBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
		{
		}

		/// <summary>
		/// Called when a property has changed value.
		/// </summary>
		/// <param name="property">The changed value.</param>
		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			// The caption is rebuilt before the base handler runs, so it is current when the
			// change is passed on.
			UpdateTargetDisplayName(GatherInputValues());
			base.OnPropertyChanged(property);
		}

		/// <summary>
		/// Called when the property <see cref="IDesignTimeInterchangeableInput.ContentType" /> gets changed.
		/// </summary>
		/// <param name="interchangeableInput">The interchangeable input.</param>
		/// <param name="oldContent">The old content.</param>
		protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
		{
			// The base handler runs first so the new input content exists before the values are
			// gathered again.
			base.OnInterchangeableInputTypeChanged(interchangeableInput, oldContent);
			UpdateTargetDisplayName(GatherInputValues());
		}

		/// <summary>
		/// Called when a port value has changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void HandlePortValueChanged(object sender, ValueChangedEventArgs<object> e)
		{
			// Port changes only refresh the caption; the base handler is not called.
			UpdateTargetDisplayName(GatherInputValues());
		}

		/// <summary>
		/// Helper method to update the block display text on input/property changes.
		/// </summary>
		/// <param name="gatherInputValues">Current block input values.</param>
		private void UpdateTargetDisplayName(List<double> gatherInputValues)
		{
			// A null or empty list keeps the previous caption.
			if (gatherInputValues != null && gatherInputValues.Count > 0)
			{
				string displayName = string.Empty;
				for (int i = 0; i < gatherInputValues.Count; i++)
				{ 
					// Values are joined with " + " and nothing after the last, e.g. 1, 2 and 3
					// give "1 + 2 + 3".
					displayName += i == gatherInputValues.Count - 1 
						? string.Format("{0}", gatherInputValues[i])
						: string.Format("{0} + ", gatherInputValues[i]);
				}

				this.TargetDisplayName = displayName;
			}
		}
	}

	/// <summary>
	/// A factory to create <see cref="SummationDesignTimeBlock" />s.
	/// </summary>
	internal class SummationDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		/// <summary>
		/// Palette entry in the "Math" group, placed next to the subtraction entry.
		/// </summary>
		private static readonly HierarchyElement _hierarchyElement =
			new HierarchyElement("Math", "Addition", 40, 4, string.Empty,
				"Use this block to add two or more values.",
				 true, true, false);

		/// <summary>
		/// A singleton instance.
		/// </summary>
		public static SummationDesignTimeBlockFactory Instance =
			new SummationDesignTimeBlockFactory();

		/// <summary>
		/// Construct the one and only instance.
		/// </summary>
		public SummationDesignTimeBlockFactory()
			: base(SummationBlock.Type, _hierarchyElement)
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
				// Always false, so this factory never reports instance-based blocks.
				return false;
			}
		}

		/// <summary>
		/// Creates the design time block.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="targetId">The block identifier.</param>
		/// <param name="posX">The position X.</param>
		/// <param name="posY">The position Y.</param>
		/// <param name="tabView">The tab view.</param>
		/// <param name="scheduleMode"></param>
		/// <param name="scheduleInstance"></param>
		/// <returns></returns>
		internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX,
			double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
		{
			return new SummationDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
		}
	}
}
