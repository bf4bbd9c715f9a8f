/*
 * Design-time form of the AND block that keeps its boolean inputs in step with the input-count
 * property. The constructor reads the current count and builds that many inputs. After that,
 * OnPropertyChanged either resizes the inputs or writes counts below 2 back as 2, and it shows an
 * "Inverted" prefix on the output port while inversion is on. Inputs are added or removed only at
 * the end of the list, so existing inputs keep their names and positions.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal sealed class AndDesignTimeBlock : DesignTimeBlock
	{
		public AndDesignTimeBlock(IDesignTimeWorkflowModel owner, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, AndBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80.0)
		{
			Int32    numInputs      = (Int32)GetPropertyValue<long, long>( AndBlock.PropertyNumberOfInputPorts );
			ChangeNumberOfInputs(numInputs);
		}

		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			if (property.Descriptor == AndBlock.PropertyNumberOfInputPorts )
			{
				Int32 numInputs = (Int32)GetPropertyValue<long, long>( AndBlock.PropertyNumberOfInputPorts );

				// A count below 2 is not applied. It is overwritten with 2, and the inputs are
				// resized only when a count of 2 or more arrives here.
				if (numInputs < 2)
				{
					SetPropertyValue<long, long>(AndBlock.PropertyNumberOfInputPorts, 2L);
				}
				else
				{
					ChangeNumberOfInputs(numInputs);
				}
			}
			else if( property.Descriptor == AndBlock.PropertyInvertOutput )
			{
				Boolean invert = (Boolean)property.Value;
				IDesignTimePort outPort = GetPort(AndBlock.Output);
				outPort.Prefix = invert ? "Inverted" : String.Empty;
			}
		}

		private void ChangeNumberOfInputs(Int32 numberOfInputs)
		{
			if( numberOfInputs < 0 )
			{
				numberOfInputs = 0;
			}

			List<IDesignTimeInterchangeableInput> ccInputs = new List<IDesignTimeInterchangeableInput>( InterchangeableInputs );
			// When shrinking, for example from 5 existing inputs to a target of 3, index 3 and
			// count 2 are passed, which covers the surplus at the end.
			if( ccInputs.Count >= numberOfInputs )
			{
				RemoveInterchangeableInputs( numberOfInputs, ccInputs.Count - numberOfInputs );
			}
			else
			{
				List<InterchangeableInputDescriptor> inputDescriptors = new List<InterchangeableInputDescriptor>();

				// Growing starts at the current count. With 2 existing inputs and a target of 4,
				// inputs 2 and 3 are created, each as a boolean port plus a matching boolean
				// property named from its index.
				for( Int32 i = ccInputs.Count; i < numberOfInputs; i++ )
				{
					inputDescriptors.Add( new InterchangeableInputDescriptor( new BoolPortDescriptor( GenerateInputChar.InputName(i), GenerateInputChar.InputName(i), PortDirection.In, AllowedPortModes.Both, null, 1, 1 ),
													       new BoolBlockPropertyDescriptor( GenerateInputChar.InputName(i), GenerateInputChar.InputName(i), false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Input", null, Array.Empty<IBlockDataType>() ),
													       InterchangeableInputType.Port ) );
				}

				AddInterchangeableInputs( CreateDesignTimeInterchangableInputs( inputDescriptors ) );
			}
		}
	}
}
