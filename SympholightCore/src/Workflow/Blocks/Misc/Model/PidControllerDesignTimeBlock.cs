/*
 * Design-time model of the PID controller block, keeping its property set, limits and display text
 * consistent while the user edits it. Switching expert mode swaps the simple Gain/Attack pair for
 * the proportional, integral and derivative gains, or back, and then rebuilds the display text.
 * Editing the minimum or maximum output level reorders the two values and clamps the target light
 * level between them. The constructor and every gain-related change call UpdateBlockInfo, so
 * TargetDisplayName follows the current mode and values.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal class PidControllerDesignTimeBlock : DesignTimeBlock
	{
		private double _oldTargetLevelPropertyValue;

		#region Constructors and Destructors

		/// <summary>
		/// Builds the display text at once, so a new block shows its gain values before any
		/// property is edited.
		/// </summary>
		public PidControllerDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : base(
			owner, PidControllerBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
		{
			UpdateBlockInfo();
		}

		#endregion

		#region Overrides to DesignTimeBlock

		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			// Descriptors are compared by reference, so only the shared static descriptors from
			// PidControllerBlock match here.
			if (property.Descriptor == PidControllerBlock.ExpertMode)
			{
				var expertmode = (IDesignTimeBlockProperty<bool>) property;
				// Edits go to a copy of the current properties, and SetProperties then installs
				// the whole new set in one step.
				var properties = new List<IDesignTimeBlockProperty>(Properties);

				if (expertmode.Value)
				{
					properties.RemoveAll(x => x.Descriptor == PidControllerBlock.Gain || x.Descriptor == PidControllerBlock.Attack);
					properties.AddRange(CreateDesignTimeProperties(new BlockPropertyDescriptor[]{ PidControllerBlock.GainProportional, PidControllerBlock.GainIntegral, PidControllerBlock.GainDerivative }));
				}
				else
				{
					properties.RemoveAll(x => x.Descriptor == PidControllerBlock.GainProportional || x.Descriptor == PidControllerBlock.GainIntegral || x.Descriptor == PidControllerBlock.GainDerivative);
					properties.AddRange(CreateDesignTimeProperties(new BlockPropertyDescriptor[] { PidControllerBlock.Attack, PidControllerBlock.Gain }));
				}

				SetProperties(properties);
				// This runs after SetProperties, so the display text is built from the property
				// set that was just installed.
				UpdateBlockInfo();
			}
			else if (property.Descriptor == PidControllerBlock.MinOutputLevel || property.Descriptor == PidControllerBlock.MaxOutputLevel)
			{
				var minLevelProp = GetProperty(PidControllerBlock.MinOutputLevel);
				var maxLevelProp = GetProperty(PidControllerBlock.MaxOutputLevel);

				// values can be changed individually, so it needs to be avoided that they "cross" each other
				var newMinValue = Math.Min(minLevelProp.Value, maxLevelProp.Value);
				// For example, raising min to 90 while max is 50 gives min 50 and max 90, so min
				// never ends above max.
				var newMaxValue = Math.Max(minLevelProp.Value, maxLevelProp.Value);

				minLevelProp.SetValue(newMinValue);
				maxLevelProp.SetValue(newMaxValue);

				// The target is looked up by identifier and type-checked, so the clamp is skipped
				// when no double property is found.
				var targetLevelProp = FindPropertyByIdentifier(PidControllerBlock.TargetLightLevel.Identifier) as IDesignTimeBlockProperty<double>;

				if (targetLevelProp != null)
				{
					// update target light level
					targetLevelProp.Value = Math.Min(Math.Max(targetLevelProp.Value, newMinValue), newMaxValue);
				}
			}
			else if (property.Descriptor == PidControllerBlock.Attack || property.Descriptor == PidControllerBlock.Gain || property.Descriptor == PidControllerBlock.GainDerivative || property.Descriptor == PidControllerBlock.GainIntegral || property.Descriptor == PidControllerBlock.GainProportional)
			{
				// Any gain or step edit changes the displayed summary, so it is rebuilt.
				UpdateBlockInfo();
			}
		}

		protected override void OnInterchangeableInputTypeIsChanging(IDesignTimeInterchangeableInput interchangeableInput, object newValue)
		{
			base.OnInterchangeableInputTypeIsChanging(interchangeableInput, newValue);

			// Only the target light level input records its value here; other inputs get just the
			// base handling.
			if (interchangeableInput.InputDescriptor.Equals(PidControllerBlock.TargetLightLevel))
			{
				if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
				{
					_oldTargetLevelPropertyValue = ((IDesignTimeBlockProperty<double>) interchangeableInput.CurrentContent).Value;
				}
			}
		}

		#endregion

		#region Private Methods

		private void UpdateBlockInfo()
		{
			// With expert mode off and Gain 2, Attack 5, this yields "Responsiveness: 2 Step: 5".
			TargetDisplayName = GetPropertyValue(PidControllerBlock.ExpertMode) ? 
				$"kp: {GetPropertyValue(PidControllerBlock.GainProportional)} ki: {GetPropertyValue(PidControllerBlock.GainIntegral)} kd: {GetPropertyValue(PidControllerBlock.GainDerivative)}" : 
				$"Responsiveness: {GetPropertyValue(PidControllerBlock.Gain)} Step: {GetPropertyValue(PidControllerBlock.Attack)}";
		}
		#endregion
	}
}
