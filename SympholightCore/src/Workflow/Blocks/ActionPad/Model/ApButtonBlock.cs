using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
	/// <summary>
	/// <para>
	/// A block that provides the functionality of a button on the Action Pad. It features events that can be triggered by interacting
	/// with the Action Pad button and ports to query button status and set up a few basic properties. The button can be permanently
	/// hidden on the Action Pad or have a non-default text displayed on it.
	/// </para>
	/// </summary>
	internal static class ApButtonBlock
	{
		/// <summary>
		/// A string port that sets the text displayed on the button.
		/// </summary>
		public static readonly InterchangeableInputDescriptor ButtonText = new InterchangeableInputDescriptor(
			new StringPortDescriptor("ButtonText", "Text", PortDirection.In, AllowedPortModes.Both),
			new StringBlockPropertyDescriptor("ButtonText", "Text", "")
		);

		/// <summary>
		/// A string port that sets the text displayed on the button when it is pressed
		/// </summary>
		public static readonly InterchangeableInputDescriptor ActiveButtonText = new InterchangeableInputDescriptor(
			new StringPortDescriptor("ActiveButtonText", "Is Pressed Text", PortDirection.In, AllowedPortModes.Both),
			new StringBlockPropertyDescriptor("ActiveButtonText", "Is Pressed Text", "")
		);

		/// <summary>
		/// A string port that sets the text displayed on the tooltip of the button.
		/// </summary>
		public static readonly InterchangeableInputDescriptor ToolTipText = new InterchangeableInputDescriptor(
			new StringPortDescriptor("ToolTipText", "Tool Tip", PortDirection.In, AllowedPortModes.Both),
			new StringBlockPropertyDescriptor("ToolTipText", "Tool Tip", "")
		);

		/// <summary>
		/// An event port that triggers when the user presses the button on the Action Pad.
		/// </summary>
		public static readonly EventOutPortDescriptor PressAction = new EventOutPortDescriptor("PressAction", "Press Action");

		/// <summary>
		/// An event port that triggers when the user releases the button on the Action Pad.
		/// </summary>
		public static readonly EventOutPortDescriptor ReleaseAction = new EventOutPortDescriptor("ReleaseAction", "Release Action");

		/// <summary>
		/// A Boolean port that sets the 'pressed' state of the button.
		/// </summary>
		public static readonly InterchangeableInputDescriptor PressIn = new InterchangeableInputDescriptor(
			new BoolPortDescriptor("PressIn", "Press", PortDirection.In, AllowedPortModes.Both),
			new BoolBlockPropertyDescriptor("PressIn", "Press", true)
		);

		/// <summary>
		/// A Boolean port that conveys the current 'pressed' state of the button.
		/// </summary>
		public static readonly BoolPortDescriptor IsPressedOut = new BoolPortDescriptor("IsPressedOut", "Is Pressed", PortDirection.Out, AllowedPortModes.Both);

		/// <summary>
		/// A Boolean port that sets the visibility of the button.
		/// </summary>
		public static readonly InterchangeableInputDescriptor VisibleIn = new InterchangeableInputDescriptor(
			new BoolPortDescriptor("VisibleIn", "Visible", PortDirection.In, AllowedPortModes.Both),
			new BoolBlockPropertyDescriptor("VisibleIn", "Visible", true)
		);

		/// <summary>
		/// A Boolean port that conveys the current visibile state of the button.
		/// </summary>
		public static readonly BoolPortDescriptor IsVisibleOut = new BoolPortDescriptor("IsVisibleOut", "Is Visible", PortDirection.Out, AllowedPortModes.Both);

		/// <summary>
		/// An inspector property that determines whether the out ports will only be set by the ActionPad actions.
		/// </summary>
		public static readonly BoolBlockPropertyDescriptor OutPortFollowsOnlyUserInteraction = new BoolBlockPropertyDescriptor("OutPortFollowsOnlyUserInteraction", "Changes from ActionPad only", true, description:
			"When set to true, the output value ports will only set by the ActionPad actions, not by input port values."
		);

		/// <summary>
		/// An inspector property that determines whether the block only reacts on input value changes.
		/// </summary>
		public static readonly BoolBlockPropertyDescriptor ReactOnlyOnInValueChanges = new BoolBlockPropertyDescriptor("ReactOnlyOnInValueChanges", "React only on Value Changes", true, description:
			"When set to true, the input port value will only processed on changed value."
		);

		/// <summary>
		/// Provides the block type for the Action Pad Button Block.
		/// </summary>
		public static readonly IBlockType Type;

		/// <summary>
		/// Runs once before first use of any member, so the attributes are attached before Type is
		/// built and before any block reads these descriptors.
		/// </summary>
		static ApButtonBlock()
        {
			// Only the port half of each interchangeable input gets the unqueued attribute; the
			// inspector property half is left as it is.
			PressIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ButtonText.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ActiveButtonText.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ToolTipText.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
			VisibleIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
			// Both status outputs are marked so the block is scheduled again when the workflow
			// resumes after a pause.
			IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
			IsPressedOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));

			// The three arrays hold output ports, inspector-only properties and interchangeable
			// inputs, in that order. PressIn, ButtonText, ActiveButtonText, ToolTipText and
			// VisibleIn appear only in the third array, so each one is either a port or an
			// inspector value. The "ApButtonBlock" identifier must stay the same, because it names
			// the block type, while "Push Button" is the display name.
			Type = new BlockType("ApButtonBlock", "Push Button", true, new IPortDescriptor[]
				{
					// Output ports
					PressAction,
					ReleaseAction,
					IsPressedOut,
					IsVisibleOut
				},
				new BlockPropertyDescriptor[]
				{
					OutPortFollowsOnlyUserInteraction,
					ReactOnlyOnInValueChanges
				},
				new[]
				{
					// Input ports block - inspector properties
					PressIn,
					ButtonText,
					ActiveButtonText,
					ToolTipText,
					VisibleIn
				}
			);
		}

	}
}
