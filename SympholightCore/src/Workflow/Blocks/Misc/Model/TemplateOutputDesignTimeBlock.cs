/*
 * Keeps a template output block's display name and its hidden name property in step, and swaps the
 * block's port between a data input and an event input when the port type property changes. The
 * constructor copies the display name into the property and subscribes to name changes, and
 * OnDestroy unsubscribes. Changes also flow the other way: a new name property value becomes the
 * display name. A new port type calls a helper that replaces the port at index 0 and adds or drops
 * the allowed port modes property.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    //! @cond Doxygen_Suppress
    internal sealed class TemplateOutputDesignTimeBlock : DesignTimeBlock
    {
        public TemplateOutputDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, TemplateOutputBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            // Seeds the name property from the display name the base class assigned, so both start
            // equal.
            SetPropertyValue(TemplateOutputBlock.OutputNameProperty, DisplayName);

            DisplayNameChanged += new EventHandler<ValueChangedEventArgs<string>>(HandleDisplayNameChanged);
        }

        protected override void OnDestroy()
        {
            DisplayNameChanged -= new EventHandler<ValueChangedEventArgs<string>>(HandleDisplayNameChanged);

            base.OnDestroy();
        }



        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor == TemplateOutputBlock.OutputNameProperty)
            {
                DisplayName = GetPropertyValue(TemplateOutputBlock.OutputNameProperty);
            }
            if (property.Descriptor == TemplateOutputBlock.PortTypeProperty)
            {
                // switch between data and event port
                if ((PortType)property.Value == PortType.Data)
                    SwitchToDataPort();
                else
                    SwitchToEventPort();
            }
        }

        #region Event Handler

        private void HandleDisplayNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            try
            {
                SetPropertyValue(TemplateOutputBlock.OutputNameProperty, DisplayName);
            }
            catch (Exception)
            {
                // Restores the previous name so the display name and the name property cannot
                // diverge, then rethrows.
                DisplayName = e.OldValue;
                throw;
            }
        }
        #endregion

        #region Helpers

        private void SwitchToDataPort()
        {
            // Remove event port and add data port
            if (GetPort(TemplateOutputBlock.OutputEventPort) != null)
            {
                // The block type declares one port, so index 0 is the port being replaced.
                RemovePorts(0, 1);
                AddPorts(CreateDesignTimePorts(TemplateOutputBlock.OutputValuePort));

                List<IDesignTimeBlockProperty> designProps = new List<IDesignTimeBlockProperty>();
                designProps.AddRange(CreateDesignTimeProperties(TemplateOutputBlock.AllowedPortModesProperty));
                AddProperties(designProps);
            }
        }
        private void SwitchToEventPort()
        {
            // Remove data port and add event port
            if (GetPort(TemplateOutputBlock.OutputValuePort) != null)
            {
                RemovePorts(0, 1);
                AddPorts(CreateDesignTimePorts(TemplateOutputBlock.OutputEventPort));

                // remove port mode property since event ports are always active
                List<IDesignTimeBlockProperty> props = new List<IDesignTimeBlockProperty>(Properties);
                // The type lists Name, PortType, AllowedPortModes, so index 2 is AllowedPortModes;
                // SwitchToDataPort appends it back to the end, which is again index 2.
                props.RemoveRange(2, 1);
                SetProperties(props);
            }
        }
        #endregion
    }
    //! @endcond
}
