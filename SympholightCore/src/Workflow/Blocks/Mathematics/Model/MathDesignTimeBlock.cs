/*
 * Design-time formula block that keeps one interchangeable input per variable found in its
 * formula, and shows the formula as its display name. A formula change is handled in two steps.
 * OnPropertyIsChanging validates the new text and records which variables were added and which
 * were dropped. OnPropertyChanged then removes and creates the matching inputs.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using System;
    using System.Collections.Generic;
    using Mathos.Parser;
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.DataTypes;
    using SympholightCore.Workflow.Model.Descriptors;

    internal sealed class MathDesignTimeBlock : EventTriggeredDesignTimeBlock
    {
        /// <summary>
        /// Hold the difference worked out in OnPropertyIsChanging until OnPropertyChanged applies
        /// it.
        /// </summary>
        private readonly HashSet<string> _newVariables;
        private readonly HashSet<string> _obsoleteVariables;

        /// <summary>
        /// Variables of the formula most recently accepted in OnPropertyIsChanging.
        /// </summary>
        private HashSet<string> _allVariables;

        public MathDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, MathBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        {
            _newVariables = new HashSet<string>();
            _obsoleteVariables = new HashSet<string>();

            var formulaProperty = this.GetProperty( MathBlock.Formula);
            this.TargetDisplayName = formulaProperty.Value;
            
            // At construction every variable of the current formula is new and none is obsolete,
            // so one input is created for each.
            _allVariables = MathBlock.ValidateFormulaAndExtractVariables(formulaProperty.Value, new MathParser(true, true, true, null));
            this.CreateInputs(new HashSet<string>(), _allVariables);
        }

        /// <summary>
        /// Returning false rejects the new value. Example: current {x0, x1} and new "x0*x2" record
        /// new {x2} and obsolete {x1}. Both sets are cleared first, so a formula that fails
        /// extraction leaves them empty.
        /// </summary>
        protected override bool OnPropertyIsChanging(IDesignTimeBlockProperty property, ref object newValue)
        {
            if (!base.OnPropertyIsChanging(property, ref newValue))
            {
                return false;
            }

            if (property.Descriptor == MathBlock.Formula)
            {
                this._newVariables.Clear();
                this._obsoleteVariables.Clear();

                try
                {
                    var newVariables = MathBlock.ValidateFormulaAndExtractVariables((string)newValue, new MathParser(true, true, true, null));

                    foreach (var variable in newVariables)
                    {
                        if (!_allVariables.Contains(variable))
                        {
                            _newVariables.Add(variable);
                        }
                    }

                    foreach (var variable in _allVariables)
                    {
                        if (!newVariables.Contains(variable))
                        {
                            _obsoleteVariables.Add(variable);
                        }
                    }

                    _allVariables = newVariables;
                    this.TargetDisplayName = (string)newValue;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the recorded difference before the base handles the change.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            if (property.Descriptor == MathBlock.Formula)
            {
                this.CreateInputs(_obsoleteVariables, _newVariables);
            }
            
            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Inputs are matched to obsolete variables by Identifier and removed first. Then each new
        /// variable gets a port input named after it, backed by a double property that defaults to
        /// 0.
        /// </summary>
        private void CreateInputs(HashSet<string> obsoleteVariables, HashSet<string> newVariables)
        {
            var removes = new List<IDesignTimeInterchangeableInput>();
            foreach (var variable in obsoleteVariables)
            {
                for (var i = 0; i < InterchangeableInputs.Count; i++)
                {
                    var iDesignTimeInterchangeableInput = InterchangeableInputs[i];
                    if (iDesignTimeInterchangeableInput.Identifier == variable)
                    {
                        removes.Add(iDesignTimeInterchangeableInput);
                    }
                }
            }

            this.RemoveInterchangeableInputs(removes);

            var createChanges = new List<InterchangeableInputDescriptor>();
            foreach (var variable in newVariables)
            {
                createChanges.Add(new InterchangeableInputDescriptor(new DoublePortDescriptor(variable, variable, PortDirection.In),
                                                                        new DoubleBlockPropertyDescriptor(variable, variable, 0, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Input", null, new IBlockDataType[] { Int64DataType.Instance }), 
                                                                        InterchangeableInputType.Port));
            }

            this.AddInterchangeableInputs(CreateDesignTimeInterchangableInputs(createChanges));
        }
    }
}
