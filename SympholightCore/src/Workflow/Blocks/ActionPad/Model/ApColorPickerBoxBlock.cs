using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
	/// <summary>
	/// <para>
	/// A block that provides the functionality of a ProPhotoColorBlock Property on the Action Pad. Its ports can be used to query the
	/// values of the stored <see cref="SympholightCore.Workflow.Model.DataTypes.PhotoColor"/> object resp. its components to get the
	/// color stored in it and to set up a few basic input and output ports. Alternatively inputs and outputs can be bound to endpoints
	/// which provide PhotoColor-stored values (one block per endpoint are allowed).
	/// </para>
	/// <para>
	/// PhotoColor objects internally use RGBA values in a 64 bit integer ('long'), so in order to set and query the RGBA value
	/// <see cref="System.Int64"/> ports are used in this block.
	/// </para>
	/// </summary>
	internal static class ApColorPickerBoxBlock
	{
		/// <summary>
		/// A dynamic port holding a ProPhotoColorBlockTypeProperty value which will be copied to the input of the ColorBox control of the ActionPad.
		/// </summary>
		public static readonly DynamicPortDescriptor ColorIn = new DynamicPortDescriptor("ColorIn", "Color In", SympholightCore.Workflow.Model.PortDirection.In, AllowedPortModes.Both, null,
			SympholightCore.Workflow.Model.DataTypes.ProPhotoColorDataType.Instance);

		/// <summary>
		/// A dynamic port holding a ProPhotoColorBlockTypeProperty value which will be copied from the output of the ColorBox control of the ActionPad.
		/// </summary>
		public static readonly DynamicPortDescriptor ColorOut = new DynamicPortDescriptor("ColorOut", "Color Out", SympholightCore.Workflow.Model.PortDirection.Out, AllowedPortModes.Both, null,
			SympholightCore.Workflow.Model.DataTypes.ProPhotoColorDataType.Instance);

		/// <summary>
		/// An inspector property that determines whether the out ports will only be set by the ActionPad actions.
		/// </summary>
		/// <remarks>The out port is the color block property, so also connected endpoints will only react</remarks>
		public static readonly BoolBlockPropertyDescriptor OutPortFollowsOnlyUserInteraction = new BoolBlockPropertyDescriptor("OutPortFollowsOnlyUserInteraction", "Changes from ActionPad only", true, description:
			"When set to true the output value ports will only set by the ActionPad actions, not by Input port values."
		);

		/// <summary>
		/// An inspector property that determines whether the block only reacts on input color value changes.
		/// </summary>
		/// <remarks>The input port is the color block property, so also connected endpoints will only react</remarks>
		public static readonly BoolBlockPropertyDescriptor ReactOnlyOnInValueChanges = new BoolBlockPropertyDescriptor("ReactOnlyOnInValueChanges", "React only on Value Changes", true, description:
			"When set to true the Color Box input do only react on input value changes."
		);

		/// <summary>
		/// The <see cref="System.Int64"/> port descriptor of the R channel of the IN port
		/// </summary>
		public static readonly Int64PortDescriptor ChannelRIn = new Int64PortDescriptor("ChannelRIn", "Red In", PortDirection.In, AllowedPortModes.Both);

		/// <summary>
		/// The <see cref="System.Int64"/> port descriptor of the G channel of the IN port
		/// </summary>
		public static readonly Int64PortDescriptor ChannelGIn = new Int64PortDescriptor("ChannelGIn", "Green In", PortDirection.In, AllowedPortModes.Both);

		/// <summary>
		/// The <see cref="System.Int64"/> port descriptor of the B channel of the IN port
		/// </summary>
		public static readonly Int64PortDescriptor ChannelBIn = new Int64PortDescriptor("ChannelBIn", "Blue In", PortDirection.In, AllowedPortModes.Both);

		/// <summary>
		/// The <see cref="System.Int64"/> port descriptor of the A channel of the IN port
		/// </summary>
		public static readonly Int64PortDescriptor ChannelAIn = new Int64PortDescriptor("ChannelAIn", "Alpha In", PortDirection.In, AllowedPortModes.Both);

		/// <summary>
		/// The <see cref="System.Int64"/> port descriptor of the R channel of the OUT port
		/// </summary>
		public static readonly Int64PortDescriptor ChannelROut = new Int64PortDescriptor("ChannelROut", "Red Out", PortDirection.Out, AllowedPortModes.Both);

		/// <summary>
		/// The <see cref="System.Int64"/> port descriptor of the G channel of the OUT port
		/// </summary>
		public static readonly Int64PortDescriptor ChannelGOut = new Int64PortDescriptor("ChannelGOut", "Green Out", PortDirection.Out, AllowedPortModes.Both);

		/// <summary>
		/// The <see cref="System.Int64"/> port descriptor of the B channel of the OUT port
		/// </summary>
		public static readonly Int64PortDescriptor ChannelBOut = new Int64PortDescriptor("ChannelBOut", "Blue Out", PortDirection.Out, AllowedPortModes.Both);

		/// <summary>
		/// The <see cref="System.Int64"/> port descriptor of the A channel of the OUT port
		/// </summary>
		public static readonly Int64PortDescriptor ChannelAOut = new Int64PortDescriptor("ChannelAOut", "Alpha Out", PortDirection.Out, AllowedPortModes.Both);

		/// <summary>
		/// A Boolean port that sets the visibility of the ColorBox.
		/// </summary>
		public static readonly InterchangeableInputDescriptor VisibleIn = new InterchangeableInputDescriptor(
			new BoolPortDescriptor("VisibleIn", "Visible", SympholightCore.Workflow.Model.PortDirection.In, AllowedPortModes.Both),
			new BoolBlockPropertyDescriptor("VisibleIn", "Visible", true)
		);

		/// <summary>
		/// A Boolean port that conveys the current visibile state of the ColorBox.
		/// </summary>
		public static readonly BoolPortDescriptor IsVisibleOut = new BoolPortDescriptor("IsVisibleOut", "Is Visible", PortDirection.Out, AllowedPortModes.Both);

		/// <summary>
		/// The type of this Block
		/// </summary>
		public static readonly IBlockType Type;

		/// <summary>
		/// Unlike the button block, the colour and channel inputs here are plain ports, not
		/// interchangeable inputs, so the attribute is added to them directly.
		/// </summary>
		static ApColorPickerBoxBlock()
        {
			// add UnqueuedAttribute to Input Ports

			ColorIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
			// Each RGBA channel input is unqueued like ColorIn, so none of the five colour inputs
			// differs in queuing.
			ChannelRIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ChannelGIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ChannelBIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ChannelAIn.AddAttributes(new PortInputValuesUnqueuedAttribute());

			// add UnqueuedAttribute to Output Ports

			ColorOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
			// The unqueued attribute is also put on the outputs, including IsVisibleOut. The
			// button block puts it only on inputs.
			ChannelROut.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ChannelGOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ChannelBOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
			ChannelAOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
			IsVisibleOut.AddAttributes(new PortInputValuesUnqueuedAttribute());

			// add resume after pause behavior attribute

			ColorOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
			// Every output, the whole-colour port and the four channels, is scheduled again after
			// a pause, so the colour state and its components are refreshed together.
			ChannelROut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
			ChannelGOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
			ChannelBOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
			ChannelAOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
			// IsVisibleOut gets both attributes, so it acts like the colour outputs after a pause.
			IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));

			// The identifier "ApColorPickerBlock" differs from the class name
			// ApColorPickerBoxBlock. It is the type key, so renaming it would stop it matching
			// blocks already saved under that key. ColorIn and the channel inputs are listed as
			// ordinary ports, not interchangeable inputs, so they get no inspector fallback value.
			// Only VisibleIn does.
			Type = new BlockType("ApColorPickerBlock", "Color Box", true, new IPortDescriptor[]
				{
					// Input ports
					ColorIn,
					ChannelRIn,
					ChannelGIn,
					ChannelBIn,
					ChannelAIn,

					// Output ports
					ColorOut,
					ChannelROut,
					ChannelGOut,
					ChannelBOut,
					ChannelAOut,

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
					VisibleIn
				}
			);
		}
	}
}
