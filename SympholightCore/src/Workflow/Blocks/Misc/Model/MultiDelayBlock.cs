/*
 * Defines the Multi Delay block type. The static constructor builds its fixed ports and grid
 * properties once, and helper methods build the per-trigger-point ports, inputs and properties on
 * demand. Each per-point member is identified by a prefix followed by the integer index, such as
 * HoldTime2 or State2. Display names follow the pattern "T" plus index plus a postfix. The
 * design-time block calls these helpers when the TriggerIndices array changes. It reads indices
 * back out of identifiers with GetIndexFromHoldTimeInputDescriptorIdentifier.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	public static class MultiDelayBlock
	{
		public static readonly IBlockType Type;
		public static readonly EventInPortDescriptor TriggerPort;
		public static readonly EventOutPortDescriptor ElapsedPort;
		public static readonly DynamicPortDescriptor ValueOutPort;
		public static readonly IntArrayBlockPropertyDescriptor TriggerIndices;
		public static readonly EnumBlockPropertyDescriptor<RetriggerBehavior> RetriggerBehaviorProperty;

		/// <summary>
		/// Upper bound of the value range attached to every hold-time property in
		/// CreateHoldTimeInputDescriptor; the lower bound is 0.0.
		/// </summary>
		public const double MaxDelayTimeInSeconds = 86399.999;

		/// <summary>
		/// Index parsing strips one of these prefixes and parses what remains. StartedEnabled
		/// itself begins with Started, so a Started prefix test also matches StartedEnabled
		/// identifiers. The design-time block applies that test only to ports, and no port uses the
		/// StartedEnabled prefix.
		/// </summary>
		public const string HoldTimeIndexPrefix = "HoldTime";
		public const string InputValueIndexPrefix = "InputValue";
		public const string StateIndexPrefix = "State";
		public const string StartedIndexPrefix = "Started";
		public const string StartedEnabledIndexPrefix = "StartedEnabled";


		public const string HoldTimeDisplayNamePostfix = " Delay";
		public const string InputValueNamePostfix = " Value";
		public const string StateDisplayNamePostfix = " State";
		public const string StartedDisplayNamePostfix = " Started";
		public const string StartedEnabledDisplayNamePostfix = " Started Enabled";

		static MultiDelayBlock()
		{
			TriggerPort = new EventInPortDescriptor("Trigger", "Trigger", null);
			ElapsedPort = new EventOutPortDescriptor("Elapsed", "Elapsed", null);
			// Accepts Int64, Double or String data; the design-time block keeps its type matched
			// to the per-point value inputs.
			ValueOutPort = new DynamicPortDescriptor("OutputValue", "Value", PortDirection.Out, AllowedPortModes.Both, null, Int64BlockProperty.Type, DoubleBlockProperty.Type, StringBlockProperty.Type);

			// Starts as an empty array and is hidden from the property grid by the attribute added
			// below; the design-time block sets it to 0, 1 and 2 on creation.
			TriggerIndices = new IntArrayBlockPropertyDescriptor("TriggerIndices", "Trigger Indices", new int[0], WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Sets the port/input indices for the different trigger points", null);
			RetriggerBehaviorProperty = new EnumBlockPropertyDescriptor<RetriggerBehavior>("RetriggerBehavior", "Retrigger Behavior", RetriggerBehavior.Restart, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Defines what happens when the block is triggered while the trigger sequence is still running. Default is to start from the beginning.", "Retrigger Behavior");

			IPortDescriptor[] ports = { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled, TriggerPort, ElapsedPort, ValueOutPort };
			TriggerIndices.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			var gridProperties = new List<BlockPropertyDescriptor> { TriggerIndices, RetriggerBehaviorProperty };

			// Only TriggerIndices and RetriggerBehavior are declared here; per-point delays,
			// values, State and Started ports and StartedEnabled flags are added at design time.
			Type = new BlockType("MultiToggleDelay", "Multi Delay", true, ports, gridProperties, null);
		}

		/// <summary>
		/// Strips the HoldTime prefix and parses the rest, so "HoldTime12" gives 12. int.Parse
		/// throws if the remainder is not an integer, so only pass identifiers already tested for
		/// the prefix.
		/// </summary>
		public static int GetIndexFromHoldTimeInputDescriptorIdentifier(string identifier)
		{
			var substring = identifier.Substring(HoldTimeIndexPrefix.Length);
			return int.Parse(substring);
		}

		public static string CreateHoldTimeInputDescriptorIdentifier(int index)
		{
			return MultiDelayBlock.HoldTimeIndexPrefix + index;
		}

		public static string CreateValueInputDescriptorIdentifier(int index)
		{
			return InputValueIndexPrefix + index;
		}

		public static string CreateStatePortDescriptorIdentifier(int index)
		{
			return StateIndexPrefix + index;
		}

		public static string CreateStartedPortDescriptorIdentifier(int index)
		{
			return StartedIndexPrefix + index;
		}

		public static string CreateStartedEnabledPropertyDescriptorIdentifier(int index)
		{
			return StartedEnabledIndexPrefix + index;
		}

		/// <summary>
		/// Builds the delay input for one point: a passive double port and a double property share
		/// one identifier. The input starts in property mode with 1.0 seconds, limited to 0.0 up to
		/// MaxDelayTimeInSeconds. For index 3 this gives identifier HoldTime3 and display name "T3
		/// Delay".
		/// </summary>
		public static InterchangeableInputDescriptor CreateHoldTimeInputDescriptor(int index)
		{
			var identifier = MultiDelayBlock.CreateHoldTimeInputDescriptorIdentifier(index);
			var displayName = "T" + index + HoldTimeDisplayNamePostfix;

			var delayPropertyDescriptor = new DoubleBlockPropertyDescriptor(identifier, displayName, 1.0, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The time in seconds after which the state will be reset after it has been set.", null);
			delayPropertyDescriptor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));

			var holdTimeinput = new InterchangeableInputDescriptor(new DoublePortDescriptor(identifier, displayName, PortDirection.In, AllowedPortModes.Passive,  null, 1, 1), delayPropertyDescriptor, InterchangeableInputType.Property);
			holdTimeinput.PropertyDescriptor.AddAttributes(new BlockPropertyValueRangeAttribute(0.0, MaxDelayTimeInSeconds));
			holdTimeinput.PropertyDescriptor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			return holdTimeinput;
		}

		/// <summary>
		/// Value input for one point, either a passive dynamic port or an Int64 property defaulting
		/// to 0. Both allow Int64, Double and String, so the design-time block can switch them to
		/// one shared type.
		/// </summary>
		public static InterchangeableInputDescriptor CreateValueInputDescriptor(int index)
		{
			var identifier = MultiDelayBlock.CreateValueInputDescriptorIdentifier(index);
			var displayName = "T" + index + InputValueNamePostfix;

			var output = new InterchangeableInputDescriptor(
				new DynamicPortDescriptor(
					identifier, 
					displayName, 
					PortDirection.In, 
					AllowedPortModes.Passive,
					null, 
					1,
					1,
					Int64BlockProperty.Type, 
					DoubleBlockProperty.Type,
					StringBlockProperty.Type
				),
				new Int64BlockPropertyDescriptor(
					identifier, 
					displayName,
					0, 
					WorkflowPropertyAccess.DesignTimeRuntimeReadable, 
					"The value to be propagated to the output value when the trigger point is reached.",
					null,
					Int64BlockProperty.Type, 
					DoubleBlockProperty.Type,
					StringBlockProperty.Type
				),
				InterchangeableInputType.Property
			);
			output.PropertyDescriptor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			return output;
		}

		/// <summary>
		/// Active boolean output for one point, for example State1 shown as "T1 State".
		/// </summary>
		public static BoolPortDescriptor CreateStatePortDescriptor(int index)
		{
			return new BoolPortDescriptor(CreateStatePortDescriptorIdentifier(index), "T" + index + StateDisplayNamePostfix, PortDirection.Out, AllowedPortModes.Active, null, 1, 1);
		}

		/// <summary>
		/// The display name is passed in, so the design-time block can reuse a renamed delay
		/// input's name; with name "T2" the port shows "T2 Started".
		/// </summary>
		public static EventOutPortDescriptor CreateStartedPortDescriptor(int index, string name)
		{
			return new EventOutPortDescriptor(CreateStartedPortDescriptorIdentifier(index), name + StartedDisplayNamePostfix, null);
		}

		/// <summary>
		/// Defaults to true, so each new trigger point gets its Started port; toggling it in the
		/// design-time block adds or removes that port.
		/// </summary>
		public static BoolBlockPropertyDescriptor CreateStartedEndabledPropertyDescriptor(int index)
		{
			var descriptor = new BoolBlockPropertyDescriptor(CreateStartedEnabledPropertyDescriptorIdentifier(index), "T" + index + StartedEnabledDisplayNamePostfix, true, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "True if the started trigger out port for this trigger point is created else false", null);
			descriptor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
			return descriptor;
		}
	}
}
