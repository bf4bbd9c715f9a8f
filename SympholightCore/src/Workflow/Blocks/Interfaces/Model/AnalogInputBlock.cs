/*
 * Defines the "AnalogInput" block type as a single shared instance: the static constructor
 * collects three port descriptors (the enable pair from DeactivatableBlock plus an Int64 output)
 * and one boolean property, then hands them to a DeviceBasedBlockType stored in Type.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
	#region Type

	/// <summary>
	/// Definition of the <see cref="IBlockType"/> for "AnalogInput".
	/// </summary>
	internal static class AnalogInputBlock
	{
		#region general block information

		/// <summary>
		/// The block type.
		/// </summary>
		public static readonly IBlockType Type;

		#endregion

		#region ports / properties / input / output values

		/// <summary>
		/// An outgoing Int64 port that only allows the active port mode.
		/// </summary>
		public static readonly Int64PortDescriptor DigitalInputValue = new Int64PortDescriptor(
			"DigitalInputValue", "Digital Input", PortDirection.Out, AllowedPortModes.Active);

		/// <summary>
		/// Defaults to false and is readable at both design time and runtime.
		/// </summary>
		public static readonly BoolBlockPropertyDescriptor PropertySaturate =
			new BoolBlockPropertyDescriptor("Saturate", "Saturate", false,
			WorkflowPropertyAccess.DesignTimeRuntimeReadable,
			"If true, saturate underflow/overflow values to the target range limits.", null);

		#endregion

		#region constructor / null defaults

		/// <summary>
		/// Construct the one and only block type.
		/// </summary>
		static AnalogInputBlock()
		{
			// Static field initializers run before this constructor body, so DigitalInputValue and
			// PropertySaturate are already set when these arrays are built.
			IPortDescriptor[] m_ports =
			{
				DeactivatableBlock.Enable,
				DeactivatableBlock.IsEnabled,
				DigitalInputValue
			};

			BlockPropertyDescriptor[] m_propertyDescriptors =
			{
				PropertySaturate
			};

			Type = new DeviceBasedBlockType("AnalogInput", "Analog / Digital Contact", false,
				m_ports, m_propertyDescriptors, null);
		}

		#endregion
	}

	#endregion
}
