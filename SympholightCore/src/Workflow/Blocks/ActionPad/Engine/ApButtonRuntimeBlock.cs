/*
 * Connects an action-pad button to a workflow block. Text, active text, tooltip, visibility and
 * press inputs are passed on to the button. The button's press, release and visibility changes are
 * reported back through the IsPressedOut and IsVisibleOut data ports and the PressAction and
 * ReleaseAction event ports. Visibility and press inputs can come from block properties or from
 * connected ports, and the creation, connection, property-change and run callbacks push the
 * current value to the button or copy it to the matching out port. Button handlers are attached
 * whenever a content object exists and detached when it is replaced or the block is destroyed.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Blocks.ActionPad.Model;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
	internal sealed class ApButtonRuntimeBlock : ContentBasedRuntimeBlock<ApButtonImpl>
    {
        /// <summary>
        /// Set to true only while RunInternal applies a PressIn value through SetPressState, so
        /// that any press or release event the button raises during that call can be recognised as
        /// coming from the block's own input rather than from the user.
        /// </summary>
        private bool _valueChangeFromOwnInput;

		public ApButtonRuntimeBlock(RuntimeWorkflowModel owner,
			INotifyInitialized notifyInitialized,
			RuntimeContent runtimeContent,
			Guid blockId,
			object designTimeBlockIdentifier,
			WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance,
			string targetId)
			: base(owner,
			notifyInitialized,
			ApButtonBlock.Type,
			runtimeContent,
			blockId,
			designTimeBlockIdentifier,
			scheduleMode,
			scheduleInstance,
			targetId)
		{
            // The content object may be null at construction; events are then attached later
            // through OnContentObjectChanged when an object is assigned.
            ApButtonImpl button = RuntimeContentObject;
            if (button != null)
            {
                RegisterButtonEvents(button);
            }
        }

		protected override void OnDestroy()
		{
            // Detaches the handlers before the base teardown so the button stops calling back into
            // a destroyed block.
            ApButtonImpl button = RuntimeContentObject;
            if (button != null)
            {
                UnregisterButtonEvents(button);
            }
            base.OnDestroy();
		}

		protected override void OnPropertyCreated(RuntimeBlockProperty property)
		{
			base.OnPropertyCreated(property);
            // VisibleIn and PressIn can each be supplied as a property or as a port; when the
            // property form is created, its value is copied straight to the matching out port so
            // downstream blocks see it before any run.
            if (property.Descriptor.Identifier == ApButtonBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                RuntimeBlockProperty<bool> isVisible = (RuntimeBlockProperty<bool>)property;
                RuntimeDataPort port = GetPort(ApButtonBlock.IsVisibleOut);
                if (port != null)
                {
                    port.SetValueFromOwner(this, isVisible.Value);
                }
            }
            else if (property.Descriptor.Identifier == ApButtonBlock.PressIn.PropertyDescriptor.Identifier)
            {
                RuntimeBlockProperty<bool> isPressed = (RuntimeBlockProperty<bool>)property;
                RuntimeDataPort port = GetPort(ApButtonBlock.IsPressedOut);
                if (port != null)
                {
                    port.SetValueFromOwner(this, isPressed.Value);
                }
            }
		}

		protected override void OnPortCreated(RuntimePort port)
		{
			base.OnPortCreated(port);
            // This is the port counterpart of OnPropertyCreated: when VisibleIn or PressIn exists
            // as a data port, its current value seeds IsVisibleOut or IsPressedOut.
            if (port.PortDescriptor == ApButtonBlock.VisibleIn.PortDescriptor)
            {
                RuntimeDataPort inPort = port as RuntimeDataPort;
                if (inPort != null)
                {
                    RuntimeDataPort outPort = GetPort(ApButtonBlock.IsVisibleOut);
                    if (outPort != null)
                    {
                        outPort.SetValueFromOwner(this, inPort.CurrentValue);
                    }
                }
            }
            else if (port.PortDescriptor == ApButtonBlock.PressIn.PortDescriptor)
            {
                RuntimeDataPort inPort = port as RuntimeDataPort;
                if (inPort != null)
                {
                    RuntimeDataPort outPort = GetPort(ApButtonBlock.IsPressedOut);
                    if (outPort != null)
                    {
                        outPort.SetValueFromOwner(this, inPort.CurrentValue);
                    }
                }
            }
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// Initial values
            RuntimeDataPort port = GetPort(ApButtonBlock.IsVisibleOut);
            // The button's own visible property has priority over the out port's existing value;
            // if the content object or the property is missing, the out port simply re-publishes
            // what it already holds.
            RuntimeProperty visibilityProperty = RuntimeContentObject?.GetProperty(ApRect.PropertyVisible);
            if (port != null)
            {
                port.SetValueFromOwner(this, visibilityProperty != null ? visibilityProperty.Value : port.CurrentValue);
            }
			
            port = GetPort(ApButtonBlock.IsPressedOut);
            if (port != null)
            {
                // The same value is pushed back to IsPressedOut, apparently to announce the
                // initial pressed state to connected blocks without changing it.
                port.SetValueFromOwner(this, port.CurrentValue);
            }
		}

		/// <summary>
		/// Handles one input at a time, chosen by initiatorDescriptor. Returns false only when
		/// there is no button or a port's GetValue fails; a null initiator or descriptor, or an
		/// unmatched descriptor, still counts as success.
		/// </summary>
		protected override bool RunInternal(
			object initiator,
			object initiatorDescriptor,
			RuntimePort remoteInitiator,
			out List<RuntimeBlock> waitingForBlocks,
			ref bool blockRequestedReschedule)
		{
			waitingForBlocks = null;
			var success = false;
			ApButtonImpl button = RuntimeContentObject;
			if (button != null)
			{
				success = true;
				if (initiator != null
					&& initiatorDescriptor != null)
				{
					if (initiatorDescriptor == ApButtonBlock.ButtonText.PortDescriptor)
					{
                        RuntimeDataPort<string> port = (RuntimeDataPort<string>)GetPort(ApButtonBlock.ButtonText.PortDescriptor);
						// If GetValue reports blocks to wait for, the button is left unchanged and
						// waitingForBlocks is handed back to the caller, so the text is applied on
						// a later run once upstream values are ready.
						success = port.GetValue(port, out string buttonText, out waitingForBlocks);
						if (success
							&& waitingForBlocks == null)
						{
							button.SetButtonText(buttonText);
						}
					}
					else if (initiatorDescriptor == ApButtonBlock.ActiveButtonText.PortDescriptor)
					{
                        RuntimeDataPort<string> port = (RuntimeDataPort<string>)GetPort(ApButtonBlock.ActiveButtonText.PortDescriptor);
						success = port.GetValue(port, out string buttonText, out waitingForBlocks);
						if (success
							&& waitingForBlocks == null)
						{
							button.SetActiveButtonText(buttonText);
						}
					}
					else if (initiatorDescriptor == ApButtonBlock.ToolTipText.PortDescriptor)
					{
                        RuntimeDataPort<string> port = (RuntimeDataPort<string>)GetPort(ApButtonBlock.ToolTipText.PortDescriptor);
						success = port.GetValue(port, out string buttonText, out waitingForBlocks);
						if (success
							&& waitingForBlocks == null)
						{
							button.SetToolTipText(buttonText);
						}
					}
					else if (initiatorDescriptor == ApButtonBlock.PressIn.PortDescriptor)
					{
                        RuntimeDataPort<bool> port = (RuntimeDataPort<bool>)GetPort(ApButtonBlock.PressIn.PortDescriptor);
						success = port.GetValue(port, out bool isPressed, out waitingForBlocks);
						if (success
							&& waitingForBlocks == null)
                        {
                            // Compares the button's state before the change with the port's
                            // current value. isInitialSet is true when they already match, e.g.
                            // the button is pressed and the port already holds true.
                            var isInitialSet = button.Data.IsPressed == port.CurrentValue;
                            // Brackets SetPressState so the press and release handlers can tell
                            // this input-driven change apart from a user click; the flag is
                            // cleared right after the call.
                            _valueChangeFromOwnInput = true;
                            button.SetPressState(isPressed);
                            _valueChangeFromOwnInput = false;
                            var reactOnlyOnInValueChanges = GetPropertyValue(ApButtonBlock.ReactOnlyOnInValueChanges);
                            var outPortFollowsOnlyUserInteraction = GetPropertyValue(ApButtonBlock.OutPortFollowsOnlyUserInteraction);
                            // The out port and events are driven here from the port value only
                            // when both options are off and the button's state already matched the
                            // port. Example: ReactOnlyOnInValueChanges false,
                            // OutPortFollowsOnlyUserInteraction false and both states true →
                            // IsPressedOut receives true and PressAction fires.
                            if (!outPortFollowsOnlyUserInteraction && !reactOnlyOnInValueChanges && isInitialSet)
							{
								RuntimeDataPort isPressedOutPort = GetPort(ApButtonBlock.IsPressedOut);
								if (isPressedOutPort != null)
								{
                                    isPressedOutPort.SetValueFromOwner(this, port.CurrentValue);
								}

								// The event follows the port's current value: true fires
								// PressAction and false fires ReleaseAction, in that order after
								// the out port has been set.
								if (port.CurrentValue)
								{
									var pressActionEvent = GetPort(ApButtonBlock.PressAction) as RuntimeEventOutPort;
									pressActionEvent?.FireEvent();
								}
								else
								{
									var releaseActionEvent = GetPort(ApButtonBlock.ReleaseAction) as RuntimeEventOutPort;
									releaseActionEvent?.FireEvent();
								}
							}
						}
					}
					else if (initiatorDescriptor == ApButtonBlock.IsPressedOut)
					{
						// While rescheduling, IsPressedOut is refreshed from the button's actual
						// state, not from any input port.
						if (_isRescheduling)
						{
							RuntimeDataPort<bool> port = GetPort(ApButtonBlock.IsPressedOut);
                            port?.SetValueFromOwner(this, button.Data.IsPressed);
						}
					}
					else if (initiatorDescriptor == ApButtonBlock.VisibleIn.PortDescriptor)
					{
                        RuntimeDataPort<bool> visInPort = (RuntimeDataPort<bool>)GetPort(ApButtonBlock.VisibleIn.PortDescriptor);
						success = visInPort.GetValue(visInPort, out bool isVisible, out waitingForBlocks);
						if (success
							&& waitingForBlocks == null)
						{
							button.SetVisible(isVisible);
						}
						// Unlike the pressed path, visibility is also copied from VisibleIn to
						// IsVisibleOut during rescheduling, even when GetValue failed or is still
						// waiting.
						if (_isRescheduling)
						{
							RuntimeDataPort<bool> visOutPort = GetPort(ApButtonBlock.IsVisibleOut);
                            visOutPort?.SetValueFromOwner(this, visInPort.CurrentValue);
						}
					}
					else if (initiatorDescriptor == ApButtonBlock.IsVisibleOut)
					{
						// Republishes the button's actual visibility during rescheduling, in the
						// same way as the IsPressedOut branch.
						if (_isRescheduling)
						{
							RuntimeDataPort<bool> port = GetPort(ApButtonBlock.IsVisibleOut);
                            port?.SetValueFromOwner(this, button.Data.IsVisible);
						}
					}
				}
			}

			return success;
		}
		
        /// <summary>
        /// The old object is unhooked before the base class swaps the content, and the new one is
        /// hooked afterwards. The new button then gets the values currently present on its
        /// connected input ports.
        /// </summary>
        protected override void OnContentObjectChanged(ApButtonImpl oldObject, ApButtonImpl newObject)
		{
            if (oldObject != null)
            {
                UnregisterButtonEvents(oldObject);
            }

            base.OnContentObjectChanged(oldObject, newObject);

			if (newObject != null)
			{
                RegisterButtonEvents(newObject);
                // Initialize the button with the last received button text
                RuntimeDataPort<string> buttonTextPort = (RuntimeDataPort<string>)GetPort(ApButtonBlock.ButtonText.PortDescriptor);
                if (buttonTextPort != null)
				{
					// Each connection's source value is applied in turn, so with several
					// connections on one input the last one in the list decides the result.
					for (var index = 0; index < buttonTextPort.Connections.Count; ++index)
					{
						var connection = buttonTextPort.Connections[index];
                        if (connection.OutPort is RuntimeDataPort<string> port)
						{
							newObject.SetButtonText(port.CurrentValue);
						}
					}
				}

				RuntimeDataPort<string> activeButtonTextPort = (RuntimeDataPort<string>)GetPort(ApButtonBlock.ActiveButtonText.PortDescriptor);
				if (activeButtonTextPort != null)
				{
					for (var index = 0; index < activeButtonTextPort.Connections.Count; ++index)
					{
						var connection = activeButtonTextPort.Connections[index];
						if (connection.OutPort is RuntimeDataPort<string> port)
						{
							newObject.SetActiveButtonText(port.CurrentValue);
						}
					}
				}

				RuntimeDataPort<string> tooltipTextPort = (RuntimeDataPort<string>)GetPort(ApButtonBlock.ToolTipText.PortDescriptor);
				if (tooltipTextPort != null)
				{
					for (var index = 0; index < tooltipTextPort.Connections.Count; ++index)
					{
						var connection = tooltipTextPort.Connections[index];
						if (connection.OutPort is RuntimeDataPort<string> port)
						{
							newObject.SetToolTipText(port.CurrentValue);
						}
					}
				}

                RuntimeDataPort<bool> visiblePort = (RuntimeDataPort<bool>)GetPort(ApButtonBlock.VisibleIn.PortDescriptor);
                if (visiblePort != null)
                {
                    for (var index = 0; index < visiblePort.Connections.Count; ++index)
                    {
                        var connection = visiblePort.Connections[index];
                        if (connection.OutPort is RuntimeDataPort<bool> port)
                        {
                            newObject.SetVisible(port.CurrentValue);
                        }
                    }
                }

                // The press state is copied without setting _valueChangeFromOwnInput, so any press
                // or release event raised here is handled as user interaction.
                RuntimeDataPort<bool> pressPort = (RuntimeDataPort<bool>)GetPort(ApButtonBlock.PressIn.PortDescriptor);
                if (pressPort != null)
                {
                    for (var index = 0; index < pressPort.Connections.Count; ++index)
                    {
                        var connection = pressPort.Connections[index];
                        if (connection.OutPort is RuntimeDataPort<bool> port)
                        {
                            newObject.SetPressState(port.CurrentValue);
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Invoked when a port connection is created
		/// </summary>
		protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
		{
			base.OnPortConnected(connection);

			ApButtonImpl button = RuntimeContentObject;
			if (button != null)
			{
                // The value comes from GetCurrentButtonText, which prefers the property form of
                // the input and uses the port value only when no string property exists.
                if (connection.InPort.PortDescriptor == ApButtonBlock.ButtonText.PortDescriptor)
				{
                    // Initialize the button with the currently active button text
                    button.SetButtonText(GetCurrentButtonText(ApButtonBlock.ButtonText));
                }
                else if (connection.InPort.PortDescriptor == ApButtonBlock.ActiveButtonText.PortDescriptor)
                {
                    button.SetActiveButtonText(GetCurrentButtonText(ApButtonBlock.ActiveButtonText));
                }
                else if (connection.InPort.PortDescriptor == ApButtonBlock.ToolTipText.PortDescriptor)
                {
                    button.SetToolTipText(GetCurrentButtonText(ApButtonBlock.ToolTipText));
                }
                else if (connection.InPort.PortDescriptor == ApButtonBlock.VisibleIn.PortDescriptor)
                {
                    // When neither a visibility property nor a port can be read, GetCurrentVisible
                    // falls back to true.
                    button.SetVisible(GetCurrentVisible());
                }
                else if (connection.InPort.PortDescriptor == ApButtonBlock.PressIn.PortDescriptor)
                {
                    button.SetPressState(GetCurrentPressState());
				}
			}
		}
		
		/// <summary>
		/// Invoked when the value of a property is changed.
		/// </summary>
		protected override void OnPropertyChanged(RuntimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

            // Property changes are ignored while no button is attached; OnContentObjectChanged
            // applies port values to a newly attached button, but property values are not pushed
            // there.
            var button = RuntimeContentObject;
			if (button != null)
			{
                if (property.Descriptor.Identifier == ApButtonBlock.VisibleIn.PropertyDescriptor.Identifier)
                {
                    if (property is RuntimeBlockProperty<bool> isVisibleProperty)
                    {
                        button.SetVisible(isVisibleProperty.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApButtonBlock.PressIn.PropertyDescriptor.Identifier)
                {
                    // This also runs without _valueChangeFromOwnInput, so a press or release
                    // raised by the button here reaches the handlers as a user change.
                    if (property is RuntimeBlockProperty<bool> isPressedProperty)
                    {
                        button.SetPressState(isPressedProperty.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApButtonBlock.ButtonText.PropertyDescriptor.Identifier)
                {
                    if (property is RuntimeBlockProperty<string> buttonText)
                    {
                        button.SetButtonText(buttonText.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApButtonBlock.ActiveButtonText.PropertyDescriptor.Identifier)
                {
                    if (property is RuntimeBlockProperty<string> buttonText)
                    {
                        button.SetActiveButtonText(buttonText.Value);
                    }
                }
                else if (property.Descriptor.Identifier == ApButtonBlock.ToolTipText.PropertyDescriptor.Identifier)
                {
                    if (property is RuntimeBlockProperty<string> buttonText)
                    {
                        button.SetToolTipText(buttonText.Value);
                    }
                }
			}
		}

		/// <summary>
		/// Invoked when a port connection is cut.
		/// </summary>
		protected override void OnPortDisconnected(RuntimePort ownPort, RuntimePort targetPort)
		{
			base.OnPortDisconnected(ownPort, targetPort);

			ApButtonImpl button = RuntimeContentObject;
			if (button != null)
			{
                var descriptor = ownPort.PortDescriptor;
				// Independent ifs rather than else-if, but the descriptors differ, so at most one
				// reset runs. Visibility and press inputs are not reset on disconnect; the button
				// keeps its last state.
				if (descriptor == ApButtonBlock.ButtonText.PortDescriptor)
				{
					button.ResetButtonText();
				}
				if (descriptor == ApButtonBlock.ActiveButtonText.PortDescriptor)
				{
					button.ResetActiveButtonText();
				}
				if (descriptor == ApButtonBlock.ToolTipText.PortDescriptor)
				{
					button.ResetToolTipText();
				}
			}
		}

        private void HandleButtonPressAction(object sender, EventArgs e)
        {
            var outPortFollowsOnlyUserInteraction = GetPropertyValue(ApButtonBlock.OutPortFollowsOnlyUserInteraction);
            var needUserInteraction = !outPortFollowsOnlyUserInteraction;

            // Equivalent to !_valueChangeFromOwnInput || needUserInteraction. With
            // OutPortFollowsOnlyUserInteraction true, presses caused by the PressIn input are
            // ignored and only user presses set IsPressedOut to true and fire PressAction. With it
            // false, every press is reported.
            if (!_valueChangeFromOwnInput || (_valueChangeFromOwnInput && needUserInteraction))
            {
                RuntimeDataPort isPressedOutPort = GetPort(ApButtonBlock.IsPressedOut);
                if (isPressedOutPort != null)
                {
                    // The out port is set before the event fires, so blocks triggered by
                    // PressAction can read the new pressed state.
                    isPressedOutPort.SetValueFromOwner(this, true);
                }
       
                var pressActionEvent = GetPort(ApButtonBlock.PressAction) as RuntimeEventOutPort;
                pressActionEvent?.FireEvent();
            }
        }

		private void HandleButtonReleaseAction(object sender, EventArgs e)
        {
            var outPortFollowsOnlyUserInteraction = GetPropertyValue(ApButtonBlock.OutPortFollowsOnlyUserInteraction);
            var needUserInteraction = !outPortFollowsOnlyUserInteraction;

            // Same filter as the press handler: it passes when the change is not input-driven, or
            // when OutPortFollowsOnlyUserInteraction is false.
            if (!_valueChangeFromOwnInput || (_valueChangeFromOwnInput && needUserInteraction))
			{
				RuntimeDataPort isPressedOutPort = GetPort(ApButtonBlock.IsPressedOut);
				if (isPressedOutPort != null)
				{
					// IsPressedOut is set to false before ReleaseAction fires, so blocks triggered
					// by the event read the released state.
					isPressedOutPort.SetValueFromOwner(this, false);
				}
				
				var releaseActionEvent = GetPort(ApButtonBlock.ReleaseAction) as RuntimeEventOutPort;
				releaseActionEvent?.FireEvent();
			}
		}

		/// <summary>
		/// Along with the button's own events, the handler also subscribes to the shared
		/// RuntimeContent.PropertyChanged, which is filtered in HandleRuntimeContentPropertyChanged
		/// to this button's visibility.
		/// </summary>
		private void RegisterButtonEvents(ApButtonImpl button)
		{
            button.PressAction += HandleButtonPressAction;
			button.ReleaseAction += HandleButtonReleaseAction;
            RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
		}

		private void UnregisterButtonEvents(ApButtonImpl button)
		{
			button.PressAction -= HandleButtonPressAction;
			button.ReleaseAction -= HandleButtonReleaseAction;
            // Only the content-wide subscription is guarded by a null check; the button events are
            // always removed from the given object.
            if (RuntimeContent != null)
            {
                RuntimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
            }
		}

        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> valueEventArgs)
        {
            ApButtonImpl button = RuntimeContentObject;
            // RuntimeContent raises this event for any property of any object it owns, so only the
            // visible property of the currently attached button is passed on to IsVisibleOut.
            if (button != null && button == valueEventArgs.Value.OwnerObject
                && valueEventArgs.Value.Description == ApRect.PropertyVisible)
            {
                RuntimeDataPort port = GetPort(ApButtonBlock.IsVisibleOut);
                if (port != null)
                {
                    var property = valueEventArgs.Value;
                    port.SetValueFromOwner(this, property.Value);
                }
            }
        }

		/// <summary>
		/// Returns the string value of an interchangeable input. The property form is checked first
		/// and the data port second; when neither exists with a string type, the initial value is
		/// returned unchanged.
		/// </summary>
		private string GetCurrentButtonText(InterchangeableInputDescriptor descriptor)
		{
            var buttonText = "";
            if (GetProperty(descriptor.PropertyDescriptor) is RuntimeBlockProperty<string> buttonTextProperty)
            {
                buttonText = buttonTextProperty.Value;
            }
            else if (GetPort(descriptor.PortDescriptor) is RuntimeDataPort<string> buttonPort)
            {
                buttonText = buttonPort.CurrentValue;
            }

            return buttonText;
		}

        /// <summary>
        /// Same property-then-port order as GetCurrentButtonText for VisibleIn; defaults to true
        /// when neither is present.
        /// </summary>
        private bool GetCurrentVisible()
		{
            var isVisible = true;
            if (GetProperty(ApButtonBlock.VisibleIn.PropertyDescriptor) is RuntimeBlockProperty<bool> isVisibleProperty)
            {
                isVisible = isVisibleProperty.Value;
            }
            else if (GetPort(ApButtonBlock.VisibleIn.PortDescriptor) is RuntimeDataPort<bool> isVisiblePort)
            {
                isVisible = isVisiblePort.CurrentValue;
            }

            return isVisible;
		}

        /// <summary>
        /// Reads PressIn property-first, then port. It also defaults to true, so a connection with
        /// no readable input leaves the button pressed.
        /// </summary>
        private bool GetCurrentPressState()
        {
            var isPressed = true;
            if (GetProperty(ApButtonBlock.PressIn.PropertyDescriptor) is RuntimeBlockProperty<bool> isPressedProperty)
            {
                isPressed = isPressedProperty.Value;
            }
            else if (GetPort(ApButtonBlock.PressIn.PortDescriptor) is RuntimeDataPort<bool> isPressedPort)
            {
                isPressed = isPressedPort.CurrentValue;
            }

            return isPressed;
        }
	}
}
