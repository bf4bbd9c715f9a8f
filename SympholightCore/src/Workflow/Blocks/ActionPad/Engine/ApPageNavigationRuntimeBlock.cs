/*
 * Drives page navigation on an ActionPad content object from a workflow block. The page identifier
 * is set when the PageId property is created or changed, when the PageId port is connected, and
 * when a run is triggered from that port. GoToFirstPage, GoToPreviousPage, GoToNextPage and
 * GoToLastPage each call the matching navigation method during a run. This block writes no output
 * ports and subscribes to no events.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApPageNavigationRuntimeBlock : ContentBasedRuntimeBlock<ApContentImpl>
    {
        #region constructor / destructor

        public ApPageNavigationRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, RuntimeContent runtimeContent, Guid blockId, object designTimeBlockIdentifier, string targetId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, ApPageNavigationBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
        }

        #endregion // constructor / destructor

        #region protected Methods

        /// <summary>
        /// Applies the initial PageId property value as soon as the property exists, but only if a
        /// content object is already assigned; otherwise nothing is applied here.
        /// </summary>
        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            ApContentImpl content = RuntimeContentObject;
            if (content != null)
            {
                if (property.Descriptor == ApPageNavigationBlock.PageId.PropertyDescriptor)
                {
                    RuntimeBlockProperty<string> prop = (RuntimeBlockProperty<string>)property;
                    content.SetPageIdentifier(prop.Value);
                }
            }
        }

        /// <summary>
        /// Returns false only when no content object is assigned or the PageId port read fails.
        /// Each run handles just the input named by initiatorDescriptor. Unrecognised descriptors
        /// are ignored and still report success.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            bool result = false;
            ApContentImpl content = RuntimeContentObject;
            if (content != null)
            {
                result = true;

                if (initiator != null && initiatorDescriptor != null)
                {
                    if (initiatorDescriptor == ApPageNavigationBlock.PageId.PortDescriptor)
                    {
                        var prop = (RuntimeDataPort<string>)GetPort(ApPageNavigationBlock.PageId.PortDescriptor);
                        // Pending upstream blocks are handed back in waitingForBlocks. The page
                        // identifier is not changed until a later run supplies the value.
                        result = prop.GetValue(prop, out var value, out waitingForBlocks);
                        if (result && waitingForBlocks == null)
                        {
                            content.SetPageIdentifier(value);
                        }
                    }
                    else if (initiatorDescriptor == ApPageNavigationBlock.GoToFirstPage)
                    {
                        content.GoToFirstPage();
                    }
                    else if (initiatorDescriptor == ApPageNavigationBlock.GoToPreviousPage)
                    {
                        content.GoToPreviousPage();
                    }
                    else if (initiatorDescriptor == ApPageNavigationBlock.GoToNextPage)
                    {
                        content.GoToNextPage();
                    }
                    else if (initiatorDescriptor == ApPageNavigationBlock.GoToLastPage)
                    {
                        content.GoToLastPage();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Connecting PageId applies the current identifier immediately. GetCurrentPageIdentifier
        /// prefers the property value over the port's, and a null result is skipped.
        /// </summary>
        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);

            ApContentImpl content = RuntimeContentObject;
            if (content != null)
            {
                if (connection.InPort.PortDescriptor == ApPageNavigationBlock.PageId.PortDescriptor)
                {
                    string value = GetCurrentPageIdentifier();
                    if (value != null)
                    {
                        content.SetPageIdentifier(value);
                    }
                }
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            ApContentImpl content = RuntimeContentObject;
            if (content != null)
            {
                if (property.Descriptor == ApPageNavigationBlock.PageId.PropertyDescriptor)
                {
                    RuntimeBlockProperty<string> prop = property as RuntimeBlockProperty<string>;
                    if (prop != null)
                    {
                        content.SetPageIdentifier(prop.Value);
                    }
                }
            }
        }

        #endregion // protected Methods

        #region private Methods

        /// <summary>
        /// The lookup order is the PageId property, then the PageId port's current value, then an
        /// empty string. A property holding null yields null, which OnPortConnected skips.
        /// </summary>
        private string GetCurrentPageIdentifier()
        {
            string result = "";

            var prop = GetProperty(ApPageNavigationBlock.PageId.PropertyDescriptor) as RuntimeBlockProperty<string>;
            if (prop != null)
            {
                result = prop.Value;
            }
            else
            {
                var port = (RuntimeDataPort<string>)GetPort(ApPageNavigationBlock.PageId.PortDescriptor);
                if (port != null)
                {
                    result = port.CurrentValue;
                }
            }

            return result;
        }

        #endregion // private Methods
    }
}
