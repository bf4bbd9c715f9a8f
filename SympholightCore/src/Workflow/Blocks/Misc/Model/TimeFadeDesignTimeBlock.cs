/*
 * Design-time model of the time fade block that checks edits to its numeric properties and keeps
 * its visible trigger ports in step with the chosen port set. OnPropertyIsChanging adjusts a
 * proposed double value before the base class accepts it: the fade time is rounded to one decimal
 * and held at 0.2 or more, and the max and min values are kept from crossing each other while the
 * opposite bound holds a property value. After a change is stored, OnPropertyChanged reacts to the
 * trigger port set property by setting the hidden flag on each of the six trigger ports.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Blocks;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Design time counterpart to the <see cref="TimeFadeBlock"/>.
    /// </summary>
    public sealed class TimeFadeDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeFadeDesignTimeBlock"/> class.
        /// </summary>
        public TimeFadeDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }

        #region DesignTimeBlock

        /// <inheritdoc />
        protected override bool OnPropertyIsChanging(IDesignTimeBlockProperty property, ref object newValue)
        {
            // Only double-valued properties are adjusted; values of any other type pass straight
            // to the base class unchanged.
            if (property.CurrentDataType.RuntimeValueType == typeof(double))
            {
                // This unboxing cast throws if the boxed value is not exactly a double.
                var value = (double)newValue;

                if (property.Descriptor.Equals(TimeFadeBlock.FadeTimeInterchangeableInput.PropertyDescriptor))
                {
                    // Trim rounds to one decimal, so 1.26 becomes 1.3. A small value such as 0.14
                    // rounds to 0.1 and is then raised to the 0.2 floor.
                    value = Trim(value, 1);
                    if (value < 0.2)
                    {
                        value = 0.2;
                    }
                }
                else if (property.Descriptor.Equals(TimeFadeBlock.MaxValueInterchangeableInput.PropertyDescriptor))
                {
                    // The bound is only enforced while the min input holds a property value; with
                    // any other content type, max is left as entered. Example: with min at 10, a
                    // new max of 5 is raised to 10.
                    if (GetInput(TimeFadeBlock.MinValueInterchangeableInput).CurrentContentType == InterchangeableInputType.Property
                        && value < (double)((DesignTimeBlockProperty)GetInput(TimeFadeBlock.MinValueInterchangeableInput).CurrentContent).Value)
                    {
                        value = (double)((DesignTimeBlockProperty)GetInput(TimeFadeBlock.MinValueInterchangeableInput).CurrentContent).Value;
                    }
                }
                else if (property.Descriptor.Equals(TimeFadeBlock.MinValueInterchangeableInput.PropertyDescriptor))
                {
                    // This mirrors the max rule: with max held as a property at 50, a new min of
                    // 60 is lowered to 50.
                    if (GetInput(TimeFadeBlock.MaxValueInterchangeableInput).CurrentContentType == InterchangeableInputType.Property
                        && value > (double)((DesignTimeBlockProperty)GetInput(TimeFadeBlock.MaxValueInterchangeableInput).CurrentContent).Value)
                    {
                        value = (double)((DesignTimeBlockProperty)GetInput(TimeFadeBlock.MaxValueInterchangeableInput).CurrentContent).Value;
                    }
                }

                // The value is written back through the ref parameter so the base call and the
                // caller see the adjusted value.
                newValue = value;
            }
            return base.OnPropertyIsChanging(property, ref newValue);
        }

        /// <inheritdoc />
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // Base handling runs before the port visibility updates below.
            base.OnPropertyChanged(property);

            // Show/Hide ports
            if (property.Descriptor == TimeFadeBlock.TriggerPortSetProperty)
            {
                // Each case sets all six trigger ports explicitly, so switching between port sets
                // never leaves a port from the previous set visible.
                switch (((IDesignTimeBlockProperty<FadeTriggerPortSet>) property).Value)
                {
                    // Bool data ports: the two bool inputs are shown and all four event ports are
                    // hidden.
                    case FadeTriggerPortSet.BoolDataPorts:
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeUpBoolInPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeDownBoolInPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeUpEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeDownEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.PauseEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.SingleFadeEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        break;
                    // Dedicated events: the fade up, fade down and pause events are shown, and the
                    // bool inputs and the single fade event are hidden.
                    case FadeTriggerPortSet.DedicatedEvents:
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeUpBoolInPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeDownBoolInPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeUpEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeDownEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.PauseEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.SingleFadeEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        break;
                    // Single event: only the single fade event port is shown.
                    case FadeTriggerPortSet.SingleEvent:
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeUpBoolInPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeDownBoolInPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeUpEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeDownEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.PauseEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = true;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.SingleFadeEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        break;
                    // All: every one of the six trigger ports is shown.
                    case FadeTriggerPortSet.All:
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeUpBoolInPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeDownBoolInPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeUpEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.FadeDownEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.PauseEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        ((PortHiddenAttribute)GetPort(TimeFadeBlock.SingleFadeEventPort).GetAttribute(PortHiddenAttribute.AttributeID)).Hidden = false;
                        break;
                    default:
                        // Any value outside the four handled enum members ends up here, after the
                        // base handler has already run.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion

        /// <summary>
        /// Rounds v to n decimal places by scaling with 10^n, rounding to a whole number and
        /// scaling back. Math.Round uses banker's rounding here, so Trim(0.25, 1) goes 2.5 → 2 →
        /// 0.2 rather than 0.3.
        /// </summary>
        private static double Trim(double v, int n)
        {
            var s = Math.Pow(10, n);
            return Math.Round(v * s) / s;
        }
    }
}
