/*
 * Connects a toggle-button content object to the workflow engine, carrying values in both
 * directions. Button text, active text, tooltip, visibility and press state reach the button from
 * block properties, newly connected source ports, or RunInternal when an input port triggers the
 * block. The button's ToggleOn and ToggleOff events and the content's Visible property changes
 * flow back out to IsPressedOut, IsVisibleOut and the toggle-on and toggle-off event ports. The
 * _valueChangeFromOwnInput flag is shared between RunInternal and the toggle handlers so they can
 * tell block-driven press changes from other ones. Subscriptions are added in the constructor or
 * on content swap and removed on destroy or swap.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.ActionPad.Controls.ContentModel;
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
    /// <summary>
    /// Sits between the engine's port and property model and an ApToggleButtonImpl obtained through
    /// RuntimeContentObject, which may be null, so every member checks it before use.
    /// </summary>
    internal sealed class ApToggleButtonRuntimeBlock : ContentBasedRuntimeBlock<ApToggleButtonImpl>
    {
        /// <summary>
        /// True only while RunInternal is inside its SetPressState call; the toggle handlers read
        /// it to decide whether a press change came from the block's own PressIn input.
        /// </summary>
        private bool _valueChangeFromOwnInput;

        /// <summary>
        /// Subscribes only if a content object already exists; a content object that arrives later
        /// is subscribed in OnContentObjectChanged instead.
        /// </summary>
        public ApToggleButtonRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, RuntimeContent runtimeContent, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId) : base(owner, notifyInitialized, ApToggleButtonBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            var apTounggleButtonImpl = RuntimeContentObject;
            if (apTounggleButtonImpl != null)
            {
                RegisterToggleButtonEvents(apTounggleButtonImpl);
            }
        }

        /// <summary>
        /// Unsubscribes before the base teardown, while RuntimeContentObject can still be read, so
        /// the button's events no longer reach this block afterwards.
        /// </summary>
        protected override void OnDestroy()
        {
            var apTounggleButtonImpl = RuntimeContentObject;
            if (apTounggleButtonImpl != null)
            {
                UnregisterToggleButtonEvents(apTounggleButtonImpl);
            }
            base.OnDestroy();
        }

        /// <summary>
        /// When VisibleIn or PressIn exists as a property rather than as a port, its value is
        /// copied to the matching out port right away; the direct casts require these properties to
        /// be RuntimeBlockProperty&lt;bool&gt;.
        /// </summary>
        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);
            if (property.Descriptor.Identifier == ApToggleButtonBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                var bProperty = (RuntimeBlockProperty<bool>)property;

                var isVisibleOut = GetPort<bool, bool>(ApToggleButtonBlock.IsVisibleOut);

                isVisibleOut?.SetValueFromOwner(this, bProperty.Value);
            }
            else if (property.Descriptor.Identifier == ApToggleButtonBlock.PressIn.PropertyDescriptor.Identifier)
            {
                var bProperty = (RuntimeBlockProperty<bool>)property;

                var isPressedOut = GetPort<bool, bool>(ApToggleButtonBlock.IsPressedOut);

                isPressedOut?.SetValueFromOwner(this, bProperty.Value);
            }
        }

        /// <summary>
        /// The port-based counterpart of OnPropertyCreated: a newly created VisibleIn or PressIn
        /// data port seeds IsVisibleOut or IsPressedOut with its current value; other port types
        /// are ignored through the as-cast.
        /// </summary>
        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            if (port.PortDescriptor == ApToggleButtonBlock.VisibleIn.PortDescriptor)
            {
                var dataPort = port as RuntimeDataPort;
                if (dataPort != null)
                {
                    var isVisibleOut = GetPort<bool, bool>(ApToggleButtonBlock.IsVisibleOut);

                    isVisibleOut?.SetValueFromOwner(this, dataPort.CurrentValue);
                }
            }
            else if (port.PortDescriptor == ApToggleButtonBlock.PressIn.PortDescriptor)
            {
                var dataPort = port as RuntimeDataPort;
                if (dataPort != null)
                {
                    var isPressedOut = GetPort<bool, bool>(ApToggleButtonBlock.IsPressedOut);

                    isPressedOut?.SetValueFromOwner(this, dataPort.CurrentValue);
                }
            }
        }

        /// <summary>
        /// IsVisibleOut takes the content's Visible property when the content object has one and
        /// otherwise keeps its own value; IsPressedOut has no content source here, so its own
        /// current value is written back through SetValueFromOwner.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            var isVisibleOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsVisibleOut);

            var visibleProperty = RuntimeContentObject?.GetProperty<bool, bool>(ApRect.PropertyVisible);
            if (isVisibleOutPort != null)
            {
                isVisibleOutPort.SetValueFromOwner(this, visibleProperty != null ? visibleProperty.Value : isVisibleOutPort.CurrentValue);
            }

            var isPressedOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsPressedOut);
            if (isPressedOutPort != null)
            {
                isPressedOutPort.SetValueFromOwner(this, isPressedOutPort.CurrentValue);
            }
        }

        /// <summary>
        /// Returns false only when there is no content object. A run without both an initiator and
        /// its descriptor does nothing and still returns true; otherwise the initiating port
        /// descriptor selects exactly one branch.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            var retVal = false;

            var apButtonImpl = RuntimeContentObject;
            if (apButtonImpl != null)
            {
                retVal = true;
                if (initiator != null && initiatorDescriptor != null)
                {
                    if (initiatorDescriptor == ApToggleButtonBlock.ButtonText.PortDescriptor)
                    {
                        var buttonTextInPort = GetPort(ApToggleButtonBlock.ButtonText.PortDescriptor) as RuntimeDataPort<string>;
                        if (buttonTextInPort != null)
                        {
                            apButtonImpl.SetButtonText(buttonTextInPort.CurrentValue);
                        }
                    }
                    else if (initiatorDescriptor == ApToggleButtonBlock.ActiveButtonText.PortDescriptor)
                    {
                        var activeButtonTextInPort = GetPort(ApToggleButtonBlock.ActiveButtonText.PortDescriptor) as RuntimeDataPort<string>;
                        if (activeButtonTextInPort != null)
                        {
                            apButtonImpl.SetActiveButtonText(activeButtonTextInPort.CurrentValue);
                        }
                    }
                    else if (initiatorDescriptor == ApToggleButtonBlock.ToolTipText.PortDescriptor)
                    {
                        var toolTipTextInPort = GetPort(ApToggleButtonBlock.ToolTipText.PortDescriptor) as RuntimeDataPort<string>;
                        if (toolTipTextInPort != null)
                        {
                            apButtonImpl.SetToolTipText(toolTipTextInPort.CurrentValue);
                        }
                    }
                    else if (initiatorDescriptor == ApToggleButtonBlock.PressIn.PortDescriptor)
                    {
                        var isPressedInPort = GetPort(ApToggleButtonBlock.PressIn.PortDescriptor) as RuntimeDataPort<bool>;
                        if (isPressedInPort != null)
                        {
                            // True when the requested value equals the state the button already
                            // has. For example, ActiveState with input true or InactiveState with
                            // input false gives true, while ActiveState with input false gives
                            // false. It must be read before SetPressState changes the state.
                            var currentState = (apButtonImpl.Data.ToggleState == ApToggleState.ActiveState && isPressedInPort.CurrentValue)
                                || (apButtonImpl.Data.ToggleState == ApToggleState.InactiveState && !isPressedInPort.CurrentValue);

                            // A ToggleOn or ToggleOff handler running while the flag is set skips
                            // IsPressedOut and the event ports if
                            // OutPortFollowsOnlyUserInteraction is true; clearing the flag right
                            // afterwards keeps later user clicks unaffected.
                            _valueChangeFromOwnInput = true; //required to prevent a reset of the out port signals
                            apButtonImpl.SetPressState(isPressedInPort.CurrentValue);
                            _valueChangeFromOwnInput = false;

                            // Only when neither property is set and the state did not change does
                            // this branch itself rewrite IsPressedOut and fire the matching
                            // toggle-on or toggle-off event. With ActiveState and input true,
                            // IsPressedOut gets true and ToggleOnAction fires again.
                            var reactOnlyOnInValueChanges = GetPropertyValue(ApToggleButtonBlock.ReactOnlyOnInValueChanges);
                            var onlyOnUserInteraction = GetPropertyValue(ApToggleButtonBlock.OutPortFollowsOnlyUserInteraction);
                            if (!onlyOnUserInteraction && !reactOnlyOnInValueChanges && currentState)
                            {
                                var isPressedOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsPressedOut);
                                isPressedOutPort?.SetValueFromOwner(this, isPressedInPort.CurrentValue);
                                if (isPressedInPort.CurrentValue)
                                {
                                    var toggleOnPort = GetPort(ApToggleButtonBlock.ToggleOnAction) as RuntimeEventOutPort;
                                    toggleOnPort?.FireEvent();
                                }
                                else
                                {
                                    var toggleOffPort = GetPort(ApToggleButtonBlock.ToggleOffAction) as RuntimeEventOutPort;
                                    toggleOffPort?.FireEvent();
                                }
                            }
                        }
                    }
                    else if (initiatorDescriptor == ApToggleButtonBlock.IsPressedOut)
                    {
                        if (_isRescheduling) //ensure to update the port-value after a deserialization since engine-restart to ensure correct state
                        {
                            var isPressedOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsPressedOut);
                            isPressedOutPort?.SetValueFromOwner(this, apButtonImpl.Data.IsPressed);
                        }
                    }
                    else if (initiatorDescriptor == ApToggleButtonBlock.VisibleIn.PortDescriptor)
                    {
                        var isVisibleInPort = GetPort(ApToggleButtonBlock.VisibleIn.PortDescriptor) as RuntimeDataPort<bool>;
                        if (isVisibleInPort != null)
                        {
                            // Outside rescheduling this branch leaves IsVisibleOut alone; that
                            // port is otherwise written by HandleRuntimeContentPropertyChanged
                            // when the content's Visible property reports a change.
                            apButtonImpl.SetVisible(isVisibleInPort.CurrentValue);

                            if (_isRescheduling) //ensure to update the port-value after a deserialization since engine-restart to ensure correct state
                            {
                                var isVisibleOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsVisibleOut);
                                isVisibleOutPort?.SetValueFromOwner(this, isVisibleInPort.CurrentValue);
                            }
                        }
                    }
                    else if (initiatorDescriptor == ApToggleButtonBlock.IsVisibleOut && _isRescheduling) //ensure to update the port-value after a deserialization since engine-restart to ensure correct state
                    {
                        var isVisibleOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsVisibleOut);
                        isVisibleOutPort?.SetValueFromOwner(this, apButtonImpl.Data.IsVisible);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// The old object is unsubscribed before the base call and the new one subscribed after it,
        /// so events from at most one button reach the handlers. The new button is then filled from
        /// the current values of connected source ports; block property values are not pushed here.
        /// </summary>
        protected override void OnContentObjectChanged(ApToggleButtonImpl oldObject, ApToggleButtonImpl newObject)
        {
            if (oldObject != null)
            {
                UnregisterToggleButtonEvents(oldObject);
            }

            base.OnContentObjectChanged(oldObject, newObject);

            if (newObject != null)
            {
                RegisterToggleButtonEvents(newObject);

                // Every connection is applied in order, so with several sources the last
                // connection's value is what remains. For example, two sources with "A" then "B"
                // leave "B"; an input with no connections leaves the new button's value untouched.
                var buttonTextInPort = GetPort(ApToggleButtonBlock.ButtonText.PortDescriptor) as RuntimeDataPort<string>;
                if (buttonTextInPort != null)
                {
                    for (var i = 0; i < buttonTextInPort.Connections.Count; i++)
                    {
                        var connection = buttonTextInPort.Connections[i];
                        var sourcePort = connection.OutPort as RuntimeDataPort<string>;
                        if (sourcePort != null)
                        {
                            newObject.SetButtonText(sourcePort.CurrentValue);
                        }
                    }
                }

                var activeButtonTextPort = GetPort(ApToggleButtonBlock.ActiveButtonText.PortDescriptor) as RuntimeDataPort<string>;
                if (activeButtonTextPort != null)
                {
                    for (var i = 0; i < activeButtonTextPort.Connections.Count; i++)
                    {
                        var connection = activeButtonTextPort.Connections[i];
                        var sourcePort = connection.OutPort as RuntimeDataPort<string>;
                        if (sourcePort != null)
                        {
                            newObject.SetActiveButtonText(sourcePort.CurrentValue);
                        }
                    }
                }

                var toolTipTextPort = GetPort(ApToggleButtonBlock.ToolTipText.PortDescriptor) as RuntimeDataPort<string>;
                if (toolTipTextPort != null)
                {
                    for (var i = 0; i < toolTipTextPort.Connections.Count; i++)
                    {
                        var connection = toolTipTextPort.Connections[i];
                        var sourcePort = connection.OutPort as RuntimeDataPort<string>;
                        if (sourcePort != null)
                        {
                            newObject.SetToolTipText(sourcePort.CurrentValue);
                        }
                    }
                }

                var visibleInPort = GetPort(ApToggleButtonBlock.VisibleIn.PortDescriptor) as RuntimeDataPort<bool>;
                if (visibleInPort != null)
                {
                    for (var i = 0; i < visibleInPort.Connections.Count; i++)
                    {
                        var connection = visibleInPort.Connections[i];
                        var sourcePort = connection.OutPort as RuntimeDataPort<bool>;
                        if (sourcePort != null)
                        {
                            newObject.SetVisible(sourcePort.CurrentValue);
                        }
                    }
                }

                // Applies the press state directly, without setting _valueChangeFromOwnInput, so
                // any toggle events raised here pass the handlers' filter and update the out
                // ports.
                var pressInPort = GetPort(ApToggleButtonBlock.PressIn.PortDescriptor) as RuntimeDataPort<bool>;
                if (pressInPort != null)
                {
                    for (var i = 0; i < pressInPort.Connections.Count; i++)
                    {
                        var connection = pressInPort.Connections[i];
                        var sourcePort = connection.OutPort as RuntimeDataPort<bool>;
                        if (sourcePort != null)
                        {
                            newObject.SetPressState(sourcePort.CurrentValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the current input value when a connection lands on one of the five inputs; the
        /// GetCurrent helpers prefer a block property over the port's value.
        /// </summary>
        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);
            var apButtonImpl = RuntimeContentObject;
            if (apButtonImpl != null)
            {
                // Unlike the later checks this one has no early return, so evaluation continues
                // into the remaining descriptor comparisons.
                if (connection.InPort.PortDescriptor == ApToggleButtonBlock.ButtonText.PortDescriptor)
                {
                    apButtonImpl.SetButtonText(GetCurrentButtonText(ApToggleButtonBlock.ButtonText));
                }

                if (connection.InPort.PortDescriptor == ApToggleButtonBlock.ActiveButtonText.PortDescriptor)
                {
                    apButtonImpl.SetActiveButtonText(GetCurrentButtonText(ApToggleButtonBlock.ActiveButtonText));
                    return;
                }

                if (connection.InPort.PortDescriptor == ApToggleButtonBlock.ToolTipText.PortDescriptor)
                {
                    apButtonImpl.SetToolTipText(GetCurrentButtonText(ApToggleButtonBlock.ToolTipText));
                    return;
                }

                if (connection.InPort.PortDescriptor == ApToggleButtonBlock.VisibleIn.PortDescriptor)
                {
                    apButtonImpl.SetVisible(GetCurrentVisible());

                    return;
                }

                if (connection.InPort.PortDescriptor == ApToggleButtonBlock.PressIn.PortDescriptor)
                {
                    // This path also leaves _valueChangeFromOwnInput false, so toggle events
                    // raised by it update IsPressedOut and fire the event ports.
                    apButtonImpl.SetPressState(GetCurrentPressState());
                }
            }
        }

        /// <summary>
        /// Forwards edits of the five input properties to the button; the as-casts skip a property
        /// whose type does not match.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            var apButtonImpl = RuntimeContentObject;
            if (apButtonImpl != null)
            {
                if (property.Descriptor.Identifier == ApToggleButtonBlock.VisibleIn.PropertyDescriptor.Identifier)
                {
                    var boolProp = property as RuntimeBlockProperty<bool>;

                    if (boolProp != null)
                    {
                        apButtonImpl.SetVisible(boolProp.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApToggleButtonBlock.PressIn.PropertyDescriptor.Identifier)
                {
                    var boolProp = property as RuntimeBlockProperty<bool>;

                    if (boolProp != null)
                    {
                        apButtonImpl.SetPressState(boolProp.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApToggleButtonBlock.ButtonText.PropertyDescriptor.Identifier)
                {
                    var stringProp = property as RuntimeBlockProperty<string>;

                    if (stringProp != null)
                    {
                        apButtonImpl.SetButtonText(stringProp.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApToggleButtonBlock.ActiveButtonText.PropertyDescriptor.Identifier)
                {
                    var stringProp = property as RuntimeBlockProperty<string>;

                    if (stringProp != null)
                    {
                        apButtonImpl.SetActiveButtonText(stringProp.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApToggleButtonBlock.ToolTipText.PropertyDescriptor.Identifier)
                {
                    var stringProp = property as RuntimeBlockProperty<string>;

                    if (stringProp != null)
                    {
                        apButtonImpl.SetToolTipText(stringProp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Only the three text inputs revert to the button's defaults on disconnect. Disconnecting
        /// VisibleIn or PressIn leaves the button's visibility and press state as they were.
        /// </summary>
        protected override void OnPortDisconnected(RuntimePort ownPort, RuntimePort targetPort)
        {
            base.OnPortDisconnected(ownPort, targetPort);
            var apButtonImpl = RuntimeContentObject;
            if (apButtonImpl != null)
            {
                if (ownPort.PortDescriptor == ApToggleButtonBlock.ButtonText.PortDescriptor)
                {
                    apButtonImpl.ResetButtonText();
                    return;
                }

                if (ownPort.PortDescriptor == ApToggleButtonBlock.ActiveButtonText.PortDescriptor)
                {
                    apButtonImpl.ResetActiveButtonText();
                    return;
                }

                if (ownPort.PortDescriptor == ApToggleButtonBlock.ToolTipText.PortDescriptor)
                {
                    apButtonImpl.ResetToolTipText();
                }
            }
        }

        /// <summary>
        /// The condition reduces to "not from own input, or OutPortFollowsOnlyUserInteraction is
        /// false". For example, a user click always gets through, and a PressIn-driven change gets
        /// through only while that property is false.
        /// </summary>
        private void HandleToggleButtonToggleOff(object sender, EventArgs e)
        {
            var resetBehaviour = !(GetPropertyValue(ApToggleButtonBlock.OutPortFollowsOnlyUserInteraction)); // Propety is to avoid that values in triggers are coming from own port-value update - so only value changes initiated by a user will be propargated at the output port if set

            if ((!_valueChangeFromOwnInput) || (_valueChangeFromOwnInput && resetBehaviour))
            {
                var isPressedOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsPressedOut);
                isPressedOutPort?.SetValueFromOwner(this, false);

                var toggleOffPort = GetPort(ApToggleButtonBlock.ToggleOffAction) as RuntimeEventOutPort;
                toggleOffPort?.FireEvent();
            }
        }

        /// <summary>
        /// Mirrors HandleToggleButtonToggleOff with the value true and ToggleOnAction; the two
        /// handlers must keep the same filter so on and off transitions are reported alike.
        /// </summary>
        private void HandleToggleButtonToggleOn(object sender, EventArgs e)
        {
            var resetBehaviour = !(GetPropertyValue(ApToggleButtonBlock.OutPortFollowsOnlyUserInteraction)); // Propety is to avoid that values in triggers are coming from own port-value update - so only value changes initiated by a user will be propargated at the output port if set

            if ((!_valueChangeFromOwnInput) || (_valueChangeFromOwnInput && resetBehaviour))
            {
                var isPressedOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsPressedOut);
                isPressedOutPort?.SetValueFromOwner(this, true);

                var toggleOnPort = GetPort(ApToggleButtonBlock.ToggleOnAction) as RuntimeEventOutPort;
                toggleOnPort?.FireEvent();
            }
        }

        /// <summary>
        /// Each call adds one more subscription to the same handlers, so every call must be paired
        /// with UnregisterToggleButtonEvents before it is made again for the same content.
        /// </summary>
        private void RegisterToggleButtonEvents(ApToggleButtonImpl toggleButton)
        {
            toggleButton.ToggleOff += HandleToggleButtonToggleOff;
            toggleButton.ToggleOn += HandleToggleButtonToggleOn;
            RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }

        /// <summary>
        /// Guards RuntimeContent against null, but the button's own events are removed in every
        /// case.
        /// </summary>
        private void UnregisterToggleButtonEvents(ApToggleButtonImpl toggleButton)
        {
            toggleButton.ToggleOff -= HandleToggleButtonToggleOff;
            toggleButton.ToggleOn -= HandleToggleButtonToggleOn;
            if (RuntimeContent != null)
            {
                RuntimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
            }
        }

        /// <summary>
        /// RuntimeContent may raise changes for other objects and properties, so only the Visible
        /// property of this block's current button is forwarded to IsVisibleOut.
        /// </summary>
        private void HandleRuntimeContentPropertyChanged(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<RuntimeProperty> valueEventArgs)
        {
            var impl = RuntimeContentObject;
            if (impl != null && impl == valueEventArgs.Value.OwnerObject && valueEventArgs.Value.Description == ApRect.PropertyVisible)
            {
                var isVisibleOutPort = GetPort<bool, bool>(ApToggleButtonBlock.IsVisibleOut);

                if (isVisibleOutPort != null)
                {
                    var visiblePropertyChangedValue = valueEventArgs.Value;
                    isVisibleOutPort.SetValueFromOwner(this, visiblePropertyChangedValue.Value);
                }
            }
        }

        /// <summary>
        /// Resolution order is block property, then data port, then an empty string when neither
        /// exists. A property that exists wins even if its value is null.
        /// </summary>
        private string GetCurrentButtonText(InterchangeableInputDescriptor descriptor)
        {
            var result = "";
            var val = GetProperty(descriptor.PropertyDescriptor) as RuntimeBlockProperty<string>;
            if (val != null)
            {
                result = val.Value;
            }

            else
            {
                var port = GetPort(descriptor.PortDescriptor) as RuntimeDataPort<string>;
                if (port != null)
                {
                    result = port.CurrentValue;
                }
            }

            return result;
        }

        /// <summary>
        /// Defaults to true, so a block with neither a VisibleIn property nor a port reports the
        /// button as visible.
        /// </summary>
        private bool GetCurrentVisible()
        {
            var result = true;
            var val = GetProperty(ApToggleButtonBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;
            if (val != null)
            {
                result = val.Value;
            }

            else
            {
                var port = GetPort(ApToggleButtonBlock.VisibleIn.PortDescriptor) as RuntimeDataPort<bool>;
                if (port != null)
                {
                    result = port.CurrentValue;
                }
            }

            return result;
        }

        /// <summary>
        /// Also defaults to true, so with neither a PressIn property nor a port OnPortConnected
        /// would set the button to pressed.
        /// </summary>
        private bool GetCurrentPressState()
        {
            var result = true;
            var val = GetProperty(ApToggleButtonBlock.PressIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;
            if (val != null)
            {
                result = val.Value;
            }

            else
            {
                var port = GetPort(ApToggleButtonBlock.PressIn.PortDescriptor) as RuntimeDataPort<bool>;
                if (port != null)
                {
                    result = port.CurrentValue;
                }
            }

            return result;
        }
        
    }
}
