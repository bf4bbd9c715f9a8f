/*
 * Binds a workflow block to a label content object, keeping the label's text and visibility in
 * step with the block's ports and properties. Values come in through the Text and VisibleIn ports
 * or properties and are applied to the content object. Changes on the content object go back out
 * through TextOut and IsVisibleOut via the runtime content's PropertyChanged event. The show-load
 * and engine-start events reapply connected inputs, and OnDestroy detaches the three handlers the
 * constructor attaches. The _valueChangeFromOwnInput flag, shared by RunInternal and the content
 * change handler, keeps text set from the block's own input from being echoed to TextOut.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApLabelRuntimeBlock : ContentBasedRuntimeBlock<ApLabelImpl>
    {
        #region members

        /// <summary>
        /// True only while RunInternal applies text from the Text input.
        /// HandleRuntimeContentPropertyChanged reads it to skip pushing that same text to TextOut.
        /// The visibility path never sets it, so visibility changes driven by the input still reach
        /// IsVisibleOut.
        /// </summary>
        private bool _valueChangeFromOwnInput;
        private readonly IShowFileManager _showFileManager;
        private readonly IEngineCoreInternal _engineCore;

        #endregion // members

        #region constructor / destructor

        public ApLabelRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, RuntimeContent runtimeContent, Guid blockId, object designTimeBlockIdentifier, IShowFileManager showFileManager, IEngineCoreInternal engineCore, string targetId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, ApLabelBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _showFileManager = showFileManager;
            _engineCore = engineCore;

            // set isVisibleOut to true as default. This is helpful if no ContentObject is assigned, but the block still should be executed and something should be visible.
            RuntimeDataPort<bool> isVisibleOut = GetPort<bool, bool>(ApLabelBlock.IsVisibleOut);
            // GetPort can return null when the block lacks the port, so the port writes in this
            // class are guarded the same way.
            if (isVisibleOut != null)
            {
                isVisibleOut.SetValueFromOwner(this, true);
            }

            // Both events reapply connected inputs to the label. They are detached in OnDestroy;
            // without that, these services would keep holding a reference to this block through
            // their delegates.
            _showFileManager.FinishLoad += HandleEngineStartedOrShowInitialized;
            _engineCore.Started += HandleEngineStartedOrShowInitialized;
            RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }

        protected override void OnDestroy()
        {
            if (RuntimeContent != null)
            {
                RuntimeContent.PropertyChanged -= this.HandleRuntimeContentPropertyChanged;
            }
            base.OnDestroy();

            _showFileManager.FinishLoad -= HandleEngineStartedOrShowInitialized;
            _engineCore.Started -= HandleEngineStartedOrShowInitialized;
        }

        #endregion // constructor / destructor

        #region private Methods

        /// <summary>
        /// Pushes visibility and text to the label only for inputs with at least one connection, so
        /// unconnected inputs leave the label's own values alone. Nothing happens when no content
        /// object is assigned.
        /// </summary>
        private void HandleEngineStartedOrShowInitialized(object sender, EventArgs e)
        {
            ApLabelImpl content = RuntimeContentObject;
            if (content != null)
            {
                RuntimePort port = GetPort(ApLabelBlock.VisibleIn.PortDescriptor);
                if (port != null && port.Connections.Count > 0)
                {
                    // GetCurrentVisible prefers the VisibleIn property over the port value, so a
                    // property value still wins even when the port is connected.
                    content.SetVisible(GetCurrentVisible());
                }

                port = GetPort(ApLabelBlock.Text.PortDescriptor);
                if (port != null && port.Connections.Count > 0)
                {
                    content.SetText(GetCurrentText());
                }
            }
        }

        /// <summary>
        /// When the VisibleIn property is created, its value is copied to IsVisibleOut, so
        /// downstream blocks see the configured visibility before any run.
        /// </summary>
        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            if (property.Descriptor.Identifier == ApLabelBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                RuntimeBlockProperty<bool> propBool = (RuntimeBlockProperty<bool>)property;
                RuntimeDataPort<bool> outPort = GetPort<bool, bool>(ApLabelBlock.IsVisibleOut);
                if (outPort != null)
                {
                    outPort.SetValueFromOwner(this, propBool.Value);
                }
            }
        }

        /// <summary>
        /// Seeds each output from its matching input as ports are created: VisibleIn's current
        /// value goes to IsVisibleOut, and Text's current value goes to TextOut.
        /// </summary>
        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            if (port.PortDescriptor == ApLabelBlock.VisibleIn.PortDescriptor)
            {
                RuntimeDataPort inPort = port as RuntimeDataPort;
                if (inPort != null)
                {
                    RuntimeDataPort outPort = GetPort<bool, bool>(ApLabelBlock.IsVisibleOut);
                    if (outPort != null)
                    {
                        outPort.SetValueFromOwner(this, inPort.CurrentValue);
                    }
                }
            }
            else if (port.PortDescriptor == ApLabelBlock.Text.PortDescriptor)
            {
                RuntimeDataPort inPort = port as RuntimeDataPort;
                if (inPort != null)
                {
                    RuntimeDataPort outPort = GetPort<string, string>(ApLabelBlock.TextOut);
                    if (outPort != null)
                    {
                        outPort.SetValueFromOwner(this, inPort.CurrentValue);
                    }
                }
            }
        }

        /// <summary>
        /// After initialization, the label's own visible property, if present, replaces the values
        /// IsVisibleOut got from the constructor default and from OnPropertyCreated. The output
        /// then reports the label's state.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            RuntimeProperty prop = RuntimeContentObject?.GetProperty(ApRect.PropertyVisible);
            if (prop != null)
            {
                RuntimeDataPort<bool> outPort = GetPort<bool, bool>(ApLabelBlock.IsVisibleOut);
                if (outPort != null)
                {
                    // The unboxing cast requires the content property to hold a bool. Any other
                    // value type throws InvalidCastException here.
                    outPort.SetValueFromOwner(this, (bool)prop.Value);
                }
            }
        }

        /// <summary>
        /// Returns false only when no content object is assigned or an input port read fails, and
        /// true otherwise. initiatorDescriptor selects which input or output is served. A run with
        /// no initiator changes nothing and still reports success.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            bool result = false;
            ApLabelImpl content = RuntimeContentObject;
            if (content != null)
            {
                result = true;

                if (initiator != null && initiatorDescriptor != null)
                {
                    if (initiatorDescriptor == ApLabelBlock.Text.PortDescriptor)
                    {
                        // Set before the text is applied, so any PropertyChanged event raised for
                        // the text during this step is not mirrored to TextOut. It is cleared
                        // again afterwards.
                        _valueChangeFromOwnInput = true;
                        var inPort = (RuntimeDataPort<string>)GetPort(ApLabelBlock.Text.PortDescriptor);
                        // When GetValue reports pending upstream blocks, waitingForBlocks goes
                        // back to the caller as is. The label is left unchanged until a later run
                        // supplies the value.
                        result = inPort.GetValue(inPort, out var str, out waitingForBlocks);
                        if (result && waitingForBlocks == null)
                        {
                            content.SetText(str);
                        }

                        _valueChangeFromOwnInput = false;
                    }
                    else if (initiatorDescriptor == ApLabelBlock.VisibleIn.PortDescriptor)
                    {
                        var inPort = (RuntimeDataPort<bool>)GetPort(ApLabelBlock.VisibleIn.PortDescriptor);
                        result = inPort.GetValue(inPort, out var bl, out waitingForBlocks);
                        if (result && waitingForBlocks == null)
                        {
                            content.SetVisible(bl);
                        }
                    }
                    else if (initiatorDescriptor == ApLabelBlock.IsVisibleOut)
                    {
                        // Output ports are refreshed from content.Data only when the base class's
                        // _isRescheduling flag is set. In any other run, these descriptors do
                        // nothing.
                        if (_isRescheduling)
                        {
                            RuntimeDataPort<bool> visibleOut = GetPort<bool, bool>(ApLabelBlock.IsVisibleOut);
                            if (visibleOut != null)
                            {
                                visibleOut.SetValueFromOwner(this, content.Data.IsVisible);
                            }
                        }
                    }
                    else if (initiatorDescriptor == ApLabelBlock.TextOut && _isRescheduling)
                    {
                        // Same as IsVisibleOut above, but for the label text.
                        RuntimeDataPort<string> outPort = GetPort<string, string>(ApLabelBlock.TextOut);
                        if (outPort != null)
                        {
                            outPort.SetValueFromOwner(this, content.Data.Text);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the block's inputs to a newly assigned label. Every connected string source is
        /// applied in turn with no break, so the last connection wins; then a Text property, if
        /// present, overrides it. Visibility takes only the first connected bool source and is
        /// likewise overridden by a VisibleIn property.
        /// </summary>
        protected override void OnContentObjectChanged(ApLabelImpl oldObject, ApLabelImpl newObject)
        {
            base.OnContentObjectChanged(oldObject, newObject);

            if (newObject != null)
            {
                var port = (RuntimeDataPort<string>)GetPort(ApLabelBlock.Text.PortDescriptor);
                if (port != null)
                {
                    bool noHit = true;
                    for (int i = 0; i < port.Connections.Count; i++)
                    {
                        RuntimeConnection connection = port.Connections[i];
                        if (connection.OutPort is RuntimeDataPort<string> outPort)
                        {
                            newObject.SetText(outPort.CurrentValue);
                            noHit = false;
                        }
                    }

                    // With no connected string source, TextOut reports the new label's existing
                    // text instead.
                    if (noHit)
                    {
                        RuntimeDataPort outPort = GetPort<string, string>(ApLabelBlock.TextOut);
                        if (outPort != null)
                        {
                            outPort.SetValueFromOwner(this, newObject.Data.Text);
                        }
                    }
                }

                // set Text from properties
                RuntimeBlockProperty<string> prop = (RuntimeBlockProperty<string>)GetProperty(ApLabelBlock.Text.PropertyDescriptor);
                if (prop != null)
                {
                    newObject.SetText(prop.Value);
                }

                // set Visible from outport or property
                var visiblePort = (RuntimeDataPort<bool>)GetPort(ApLabelBlock.VisibleIn.PortDescriptor);
                if (visiblePort != null)
                {
                    bool noHit = true;
                    for (int i = 0; i < visiblePort.Connections.Count; i++)
                    {
                        RuntimeConnection connection = visiblePort.Connections[i];
                        if (connection.OutPort is RuntimeDataPort<bool> outPort)
                        {
                            newObject.SetVisible(outPort.CurrentValue);
                            noHit = false;
                            break;
                        }
                    }

                    // set outport
                    if (noHit)
                    {
                        // With no connected bool source, IsVisibleOut reports the new label's own
                        // visibility.
                        RuntimeDataPort outPort = GetPort<bool, bool>(ApLabelBlock.IsVisibleOut);
                        if (outPort != null)
                        {
                            outPort.SetValueFromOwner(this, newObject.Data.IsVisible);
                        }
                    }
                }

                var propVisible = (RuntimeBlockProperty<bool>)GetProperty(ApLabelBlock.VisibleIn.PropertyDescriptor);
                if (propVisible != null)
                {
                    newObject.SetVisible(propVisible.Value);
                }
            }
        }

        /// <summary>
        /// A new connection on Text or VisibleIn applies the current value at once. GetCurrentText
        /// and GetCurrentVisible still return the property value first when a property exists.
        /// </summary>
        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);

            ApLabelImpl content = RuntimeContentObject;
            if (content != null)
            {
                if (connection.InPort.PortDescriptor == ApLabelBlock.VisibleIn.PortDescriptor)
                {
                    content.SetVisible(GetCurrentVisible());
                }
                else if (connection.InPort.PortDescriptor == ApLabelBlock.Text.PortDescriptor)
                {
                    content.SetText(GetCurrentText());
                }
            }
        }

        /// <summary>
        /// Property edits go straight to the label when one is assigned. Output ports are not
        /// written in this method.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            ApLabelImpl content = RuntimeContentObject;
            if (content != null)
            {
                if (property.Descriptor.Identifier == ApLabelBlock.VisibleIn.PropertyDescriptor.Identifier)
                {
                    if (property is RuntimeBlockProperty<bool> propB)
                    {
                        content.SetVisible(propB.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApLabelBlock.Text.PropertyDescriptor.Identifier)
                {
                    if (property is RuntimeBlockProperty<string> propS)
                    {
                        content.SetText(propS.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Handles <see cref="RuntimeContent.PropertyChanged"/> events of the runtime content obj is member of.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event args containing <see cref="RuntimeProperty"/> that changed.</param>
        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> e)
        {
            var cme = RuntimeContentObject;
            if (cme != null)
            {
                // Only changes whose owner is this block's label are mirrored; changes to other
                // objects in the runtime content are ignored.
                if (cme == e.Value.OwnerObject)
                {
                    if (e.Value.Description == ApLabel.PropertyText)
                    {
                        // Skipped while RunInternal applies text from the Text input, so
                        // input-driven text does not come back out through TextOut.
                        if (!_valueChangeFromOwnInput)
                        {
                            RuntimeDataPort port = GetPort<string, string>(ApLabelBlock.TextOut);
                            if (port != null)
                            {
                                var prop = e.Value;
                                port.SetValueFromOwner(this, prop.Value);
                            }
                        }
                    }
                    else if (e.Value.Description == ApRect.PropertyVisible)
                    {
                        RuntimeDataPort port = GetPort<bool, bool>(ApLabelBlock.IsVisibleOut);
                        if (port != null)
                        {
                            var prop = e.Value;
                            port.SetValueFromOwner(this, prop.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The lookup order is the VisibleIn property, then the VisibleIn port's current value,
        /// then true. For example, with no property and no port the result is true, matching the
        /// constructor's default for IsVisibleOut.
        /// </summary>
        private bool GetCurrentVisible()
        {
            bool result = true;

            var prop = GetProperty(ApLabelBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;
            if (prop != null)
            {
                result = prop.Value;
            }
            else
            {
                var port = (RuntimeDataPort<bool>)GetPort(ApLabelBlock.VisibleIn.PortDescriptor);
                if (port != null)
                {
                    result = port.CurrentValue;
                }
            }

            return result;
        }

        /// <summary>
        /// Same lookup order as GetCurrentVisible, applied to text: property, then port, then an
        /// empty string when neither exists.
        /// </summary>
        private string GetCurrentText()
        {
            string result = "";

            var prop = GetProperty(ApLabelBlock.Text.PropertyDescriptor) as RuntimeBlockProperty<string>;
            if (prop != null)
            {
                result = prop.Value;
            }
            else
            {
                var port = (RuntimeDataPort<string>)GetPort(ApLabelBlock.Text.PortDescriptor);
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
