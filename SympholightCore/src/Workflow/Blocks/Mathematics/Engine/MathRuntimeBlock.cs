using System;
using System.Collections.Generic;
using System.Globalization;
using Mathos.Parser;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.Mathematics.Engine
{
	#region Runtime block

	/// <summary>
	/// The mathematic functions block runtime implementation.
	/// </summary>
	internal sealed class MathRuntimeBlock : EventTriggeredRuntimeBlock
	{
		/// <summary>
		/// Number styles used to parse variable values.
		/// </summary>
		private const NumberStyles ValueNumberStyles =
			NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
			NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
			NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;

		/// <summary>
		/// The parser evaluating the formula.
		/// </summary>
		private readonly MathParser _parser;

		/// <summary>
		/// The result output port.
		/// </summary>
		private RuntimeDataPort _outPort;

		/// <summary>
		/// The current formula.
		/// </summary>
		private string _formula;

		/// <summary>
		/// The variables of the current formula.
		/// </summary>
		private HashSet<string> _variables;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="notifyInitialized"></param>
		/// <param name="blockId"></param>
		/// <param name="designTimeBlockIdentifier"></param>
		/// <param name="scheduleMode"></param>
		/// <param name="scheduleInstance"></param>
		public MathRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
			Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, notifyInitialized, MathBlock.Type, blockId, designTimeBlockIdentifier,
				scheduleMode, scheduleInstance)
		{
			// Captured here and kept in step by OnPortCreated and OnPortRemoved.
			_outPort = this.GetPort<double, double>(MathBlock.ResultOutPort);

			RuntimeBlockProperty<string> formulaProperty = this.GetProperty<string, string>(MathBlock.Formula);
			_formula = formulaProperty.Value;

			// One parser per block, so local variables never leak between blocks.
			_parser = new MathParser(true, true, true, null);
			_variables = new HashSet<string>();
		}

		/// <summary>
		/// Run the root element.
		/// </summary>
		/// <param name="initiator">The initiator of the run; this will be the block itself or
		/// the port in case of propagation.</param>
		/// <param name="initiatorDescriptor">This is either the event or the input port descriptor this run is triggered from.</param>
		/// <param name="remoteInitiator">The remote peer port in case of propagation.</param>
		/// <param name="waitingForBlocks">The blocks the run is waiting for.</param>
		/// <param name="blockRequestedReschedule">Can be used to report that the block needs rescheduling.</param>
		/// <returns></returns>
		protected override bool RunInternal(object initiator, object initiatorDescriptor,
			RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
		{
			waitingForBlocks = null;

			// Every property other than the formula and the event flag becomes a parser variable
			// under its identifier, so all such values must parse as numbers.
			for (int i = 0; i < this.Properties.Count; i++)
			{
				RuntimeBlockProperty property = this.Properties[i];
				if (property.Descriptor != MathBlock.Formula &&
					property.Descriptor != EventTriggeredBlock.IsEventBased)
				{
					// The parse uses the current culture with the styles above, e.g. "1,234.5"
					// reads as 1234.5 under an invariant-like culture.
					_parser.LocalVariables[property.Identifier] =
						double.Parse(property.Value.ToString(), ValueNumberStyles);
				}
			}

			for (int i = 0; i < Ports.Count; i++)
			{
				RuntimeDataPort dataPort = Ports[i] as RuntimeDataPort;
				if (dataPort != null && dataPort.PortDescriptor != MathBlock.ResultOutPort)
				{
					List<RuntimeBlock> portWaitingForBlocks;
					object value;
					// Inputs are gathered from every port before evaluating, so all pending
					// upstream blocks are reported in one run rather than one at a time.
					dataPort.GetValue(dataPort, out value, out portWaitingForBlocks);

					if (portWaitingForBlocks != null)
					{
						if (waitingForBlocks == null)
						{
							waitingForBlocks = new List<RuntimeBlock>(portWaitingForBlocks);
						}
						else
						{
							waitingForBlocks.AddRange(portWaitingForBlocks);
						}
					}
					else
					{
						_parser.LocalVariables[dataPort.Identifier] =
							double.Parse(value.ToString(), ValueNumberStyles);
					}
				}
			}

			// While any upstream block is still pending, the formula is not evaluated and the
			// output keeps its old value.
			if (waitingForBlocks == null)
			{
				double result = _parser.ProgrammaticallyParse(_formula);

				RuntimeDataPort outPort = _outPort;
				// With the result port removed the evaluation still runs, but the value is
				// dropped.
				if (outPort == null)
				{
					return true;
				}

				if (outPort.DataType == DoubleDataType.Instance)
				{
					outPort.SetValueFromOwner(this, result);
				}
				else if (outPort.DataType == Int64DataType.Instance)
				{
					// Convert.ToInt64 rounds half to even, e.g. 2.5 gives 2 and 3.5 gives 4.
					outPort.SetValueFromOwner(this, Convert.ToInt64(result));
				}
			}

			return true;
		}

		/// <summary>
		/// Called when a property has been changed.
		/// </summary>
		/// <param name="property">The property.</param>
		protected override void OnPropertyChanged(RuntimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Descriptor == MathBlock.Formula)
			{
				_formula = (string)property.Value;

				// Variables of the old formula are removed first so names it no longer uses do not
				// stay in the parser.
				foreach (string variable in _variables)
				{
					_parser.LocalVariables.Remove(variable);
				}

				_variables = MathBlock.ValidateFormulaAndExtractVariables(_formula, _parser);

				foreach (string variable in _variables)
				{
					// New variables start at 0.0 so the formula can be evaluated before any input
					// value arrives.
					_parser.LocalVariables[variable] = 0.0;
				}
			}

			// Every property change reschedules, not only formula changes.
			ScheduleBlock(property);
		}

		/// <summary>
		/// Called when a port has been created.
		/// </summary>
		/// <param name="port">The port.</param>
		protected override void OnPortCreated(RuntimePort port)
		{
			if (port.PortDescriptor == MathBlock.ResultOutPort)
			{
				_outPort = (RuntimeDataPort)port;
			}
		}

		/// <summary>
		/// Called when a port has been removed.
		/// </summary>
		/// <param name="port">The port.</param>
		protected override void OnPortRemoved(RuntimePort port)
		{
			if (port.PortDescriptor == MathBlock.ResultOutPort)
			{
				_outPort = null;
			}
		}
	}

	#endregion
}
