/*
 * Keeps an action-pad colour picker box content object in step with a workflow, and publishes its
 * colour as a whole colour and as 0–255 channels. Input ports handled in RunInternal, and colour
 * changes reported by the content object, are staged into _newColor. Content reports are ignored
 * for 200 ms after any input. OnTimerElapsed commits _newColor to _lastColor, pushes it to the
 * content object and writes each output whose flag is raised, or all of them while
 * _forceNewColorUpdate is set. Visibility is handled separately: VisibleIn drives the content
 * object, and its visible property is echoed on IsVisibleOut. The PropertyChanged subscription
 * made in the constructor is removed in OnDestroy.
 */
using Torverex.Base.Utils;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using Torverex.Scripting.Compatibility;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    /// <summary>
    /// Runtime block implementation of an <see cref="ApColorPickerBoxBlock"/>.
    /// </summary>
    internal sealed class ApColorPickerBoxRuntimeBlock :
        ContentBasedRuntimeBlock<ApColorPickerBoxImpl>
    {
        #region Constants

        // for converting 0-255 to 0-1 we divide by 255
        private const float Imax = 255f; // must be float here or we get numbers below e.g. 0.02941
        /// <summary>
        /// Reciprocal evaluated in float at compile time (about 0.0039216), so a channel becomes a
        /// fraction by multiplying. For example, channel 51 gives about 0.2.
        /// </summary>
        private const float ImaxInv = 1 / Imax;

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Whole-colour input, read in RunInternal and sampled from its connections when the
        /// content object changes.
        /// </summary>
        private readonly RuntimeDataPort<ProPhotoColor> _colorDataInPort;
        /// <summary>
        /// Channel inputs carry long values that ConvertChannel clamps to 0..255 before scaling to
        /// 0..1.
        /// </summary>
        private readonly RuntimeDataPort<long> _channelRDataInPort;
        private readonly RuntimeDataPort<long> _channelGDataInPort;
        private readonly RuntimeDataPort<long> _channelBDataInPort;
        private readonly RuntimeDataPort<long> _channelADataInPort;

        /// <summary>
        /// When set, the next timer tick with a content object writes ColorOut and all four channel
        /// outputs, even if nothing changed; that tick clears it.
        /// </summary>
        private bool _forceNewColorUpdate;
        /// <summary>
        /// Timestamp in HighResolutionCounter microseconds; until it passes, colour reports from
        /// the content object are not staged.
        /// </summary>
        private long _blockColorUpdateUntilInMicros;
        /// <summary>
        /// Colour last committed to the content object; its flags mark which channel outputs still
        /// have to be written on this tick.
        /// </summary>
        private ApUpdateProPhotoColor _lastColor;
        /// <summary>
        /// Staged colour awaiting the next timer tick; its flags say whether each channel output
        /// should follow the change.
        /// </summary>
        private ApUpdateProPhotoColor _newColor;

        #endregion // Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ApColorPickerBoxRuntimeBlock"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="RuntimeWorkflowModel"/> that owns this instance.</param>
        /// <param name="notifyInitialized">An <see cref="INotifyInitialized"/> target, which will be notified
        ///  after this block has been initialized.</param>
        /// <param name="blockId">The block id.</param>
        /// <param name="designTimeBlockIdentifier">The design time block identifier.</param>
        /// <param name="runtimeContent">Content model to which this instance is connected.</param>
        /// <param name="scheduleInstance">ScheduleInstance of the owning RuntimeWorkflow. </param>
        /// <param name="scheduleMode">ScheduleMode of the owning RuntimeWorkflow. </param>
        /// <param name="targetId">The id of the target.</param>
        public ApColorPickerBoxRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
            Torverex.Content.Model.RuntimeContent runtimeContent, Guid blockId, object designTimeBlockIdentifier, string targetId,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, ApColorPickerBoxBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier,
                scheduleMode, scheduleInstance, targetId)
        {
            // An explicit cast, so a port of another data type throws InvalidCastException here,
            // while a null port passes through.
            _colorDataInPort = (RuntimeDataPort<ProPhotoColor>)GetPort(ApColorPickerBoxBlock.ColorIn);

            _channelRDataInPort = GetPort(ApColorPickerBoxBlock.ChannelRIn);
            _channelGDataInPort = GetPort(ApColorPickerBoxBlock.ChannelGIn);
            _channelBDataInPort = GetPort(ApColorPickerBoxBlock.ChannelBIn);
            _channelADataInPort = GetPort(ApColorPickerBoxBlock.ChannelAIn);

            // Both colours start equal, so the first tick publishes nothing by comparison alone;
            // the force raised in OnInitialized makes it publish.
            _lastColor.ProPhotoColor = ProPhotoColors.Black;
            _newColor.ProPhotoColor = ProPhotoColors.Black;

            // Receives colour and visibility changes made on the content side; it is detached
            // again in OnDestroy.
            RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }

        #endregion // Construction

        #region Overrides

        /// <inheritdoc />
        protected override void OnDestroy()
        {
            // Read once so the null check and the unsubscribe use the same instance.
            var runtimeContent = RuntimeContent;
            if (runtimeContent != null)
            {
                runtimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
            }

            // Delegate
            base.OnDestroy();
        }

        /// <inheritdoc />
        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            // Delegate
            base.OnPropertyCreated(property);

            // Properties are matched by identifier. IsVisibleOut starts from the VisibleIn
            // property value as soon as that property exists.
            if (property.Descriptor.Identifier == ApColorPickerBoxBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                var booleanProperty = (RuntimeBlockProperty<bool>)property;
                var outPort = GetPort(ApColorPickerBoxBlock.IsVisibleOut);
                outPort?.SetValueFromOwner(this, booleanProperty.Value);
            }
        }

        /// <inheritdoc />
        protected override void OnPortCreated(RuntimePort port)
        {
            // Delegate
            base.OnPortCreated(port);

            // Port counterpart of OnPropertyCreated: when VisibleIn exists as a data port,
            // IsVisibleOut is seeded from that port's current value.
            if (port.PortDescriptor == ApColorPickerBoxBlock.VisibleIn.PortDescriptor)
            {
                if (port is RuntimeDataPort dataPort)
                {
                    var outPort = GetPort(ApColorPickerBoxBlock.IsVisibleOut);
                    outPort?.SetValueFromOwner(this, dataPort.CurrentValue);
                }
            }
        }

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            // Delegate
            base.OnInitialized();

            // The first tick after initialisation publishes every output. Opening the 200 ms
            // window also keeps the content object's initial colour reports from being staged at
            // once.
            _forceNewColorUpdate = true;
            RefreshBlockColorUpdateUntilTime();

            // Reset
            var outPort = GetPort(ApColorPickerBoxBlock.IsVisibleOut);
            var visible = RuntimeContentObject?.GetProperty(ApRect.PropertyVisible);
            // Takes the content object's visible property when it has one; otherwise IsVisibleOut
            // is written back with its own current value.
            outPort?.SetValueFromOwner(this, visible != null ? visible.Value : outPort.CurrentValue);
        }

        /// <inheritdoc />
        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);
            // The commit runs only on a difference (as ApUpdateProPhotoColor.Equals defines it) or
            // a pending force. Without a content object, nothing is committed and the force stays
            // set for a later tick.
            if (!_newColor.Equals(_lastColor) || _forceNewColorUpdate)
            {
                ApColorPickerBoxImpl csObject = RuntimeContentObject;
                if (csObject != null)
                {
                    // Set the color in the ContentObject
                    // Update the local color value
                    CopyProPhotoValues(ref _lastColor, _newColor);
                    // Copying first means _lastColor's flags are true only for channels that were
                    // requested and that moved by more than 0.001.
                    csObject.SetColor(_lastColor.ProPhotoColor);

                    if (_lastColor.UpdateOutPortR || _lastColor.UpdateOutPortG || _lastColor.UpdateOutPortB
                        || _lastColor.UpdateOutPortA || _forceNewColorUpdate)
                    {
                        // Set the output data
                        var colorOutPort = GetPort(ApColorPickerBoxBlock.ColorOut) as RuntimeDataPort;
                        // ColorOut is written if any channel flag is raised, so a change in one
                        // channel still sends the whole colour.
                        colorOutPort?.SetValueFromOwner(this, _lastColor.ProPhotoColor);
                    }


                    if (_lastColor.UpdateOutPortR || _forceNewColorUpdate)
                    {
                        // Scales 0..1 back to 0..255 and truncates. For example, R = 0.5 gives
                        // 127.5, and the byte cast gives 127.
                        long data = (byte)(_lastColor.ProPhotoColor.R * Imax);
                        // The flag is cleared once written, so the next tick does not resend this
                        // channel.
                        _lastColor.UpdateOutPortR = false;
                        RuntimeDataPort port = GetPort(ApColorPickerBoxBlock.ChannelROut);
                        port?.SetValueFromOwner(this, data);
                    }

                    if (_lastColor.UpdateOutPortG || _forceNewColorUpdate)
                    {
                        long data = (byte)(_lastColor.ProPhotoColor.G * Imax);
                        _lastColor.UpdateOutPortG = false;
                        RuntimeDataPort port = GetPort(ApColorPickerBoxBlock.ChannelGOut);
                        port?.SetValueFromOwner(this, data);
                    }

                    if (_lastColor.UpdateOutPortB || _forceNewColorUpdate)
                    {
                        long data = (byte)(_lastColor.ProPhotoColor.B * Imax);
                        _lastColor.UpdateOutPortB = false;
                        RuntimeDataPort port = GetPort(ApColorPickerBoxBlock.ChannelBOut);
                        port?.SetValueFromOwner(this, data);
                    }

                    if (_lastColor.UpdateOutPortA || _forceNewColorUpdate)
                    {
                        long data = (byte)(_lastColor.ProPhotoColor.A * Imax);
                        _lastColor.UpdateOutPortA = false;
                        RuntimeDataPort port = GetPort(ApColorPickerBoxBlock.ChannelAOut);
                        port?.SetValueFromOwner(this, data);
                    }

                    _forceNewColorUpdate = false;
                }
            }
        }

        /// <inheritdoc />
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // A non-null waitingForBlocks from a GetValue call means upstream blocks are not
            // ready. In that case nothing is staged, and the list goes back to the engine.
            waitingForBlocks = null;
            var success = false;
            var csObject = RuntimeContentObject;
            if (csObject != null)
            {
                // Stays true for an initiator that matches none of the branches; it is false only
                // with no content object, or when a GetValue call fails.
                success = true;

                if (initiator != null && initiatorDescriptor != null)
                {
                    // If outputs follow only user interaction, input-driven changes raise no
                    // output flags, so only colour changes reported by the content object reach
                    // the channel outputs.
                    var updateOutPorts = !GetPropertyValue(ApColorPickerBoxBlock.OutPortFollowsOnlyUserInteraction);
                    var reactOnlyOnInValueChanges = GetPropertyValue(ApColorPickerWheelBlock.ReactOnlyOnInValueChanges);
                    if (initiatorDescriptor == ApColorPickerBoxBlock.ColorIn)
                    {
                        // The whole incoming colour replaces the staged one. CopyProPhotoValues
                        // raises a channel's flag only if that channel moved by more than 0.001.
                        success = _colorDataInPort.GetValue(_colorDataInPort, out var colorIn, out waitingForBlocks);

                        if (success && waitingForBlocks == null)
                        {
                            var clipBoard = new ApUpdateProPhotoColor
                            {
                                ProPhotoColor = colorIn,
                                UpdateOutPortR = updateOutPorts,
                                UpdateOutPortG = updateOutPorts,
                                UpdateOutPortB = updateOutPorts,
                                UpdateOutPortA = updateOutPorts
                            };
                            CopyProPhotoValues(ref _newColor, clipBoard);
                            // This is a plain assignment, so each input either raises the force or
                            // clears one still pending. It is raised only when outputs may update
                            // and ReactOnlyOnInValueChanges is off.
                            _forceNewColorUpdate = updateOutPorts && !reactOnlyOnInValueChanges;
                            // For the next 200 ms the content object's colour reports are ignored,
                            // so the control cannot put back an older colour over this input.
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerBoxBlock.ChannelRIn)
                    {
                        success = _channelRDataInPort.GetValue(
                            _channelRDataInPort,
                            out long channelR,
                            out waitingForBlocks);
                        if (success && waitingForBlocks == null)
                        {
                            // Clamped then scaled, so 300 becomes 255 and about 1.0, and -5
                            // becomes 0. Only the red component of the staged colour changes.
                            _newColor.ProPhotoColor.R = ImaxInv * ConvertChannel(channelR);
                            _newColor.UpdateOutPortR = updateOutPorts;
                            _forceNewColorUpdate = updateOutPorts && !reactOnlyOnInValueChanges;
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerBoxBlock.ChannelGIn)
                    {
                        success = _channelGDataInPort.GetValue(
                            _channelGDataInPort,
                            out long channelG,
                            out waitingForBlocks);
                        if (success && waitingForBlocks == null)
                        {
                            // Same clamping, scaling and flag rules as the red channel, applied to
                            // green.
                            _newColor.ProPhotoColor.G = ImaxInv * ConvertChannel(channelG);
                            _newColor.UpdateOutPortG = updateOutPorts;
                            _forceNewColorUpdate = updateOutPorts && !reactOnlyOnInValueChanges;
                        RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerBoxBlock.ChannelBIn)
                    {
                        success = _channelBDataInPort.GetValue(
                            _channelBDataInPort,
                            out long channelB,
                            out waitingForBlocks);
                        if (success && waitingForBlocks == null)
                        {
                            // Same clamping, scaling and flag rules as the red channel, applied to
                            // blue.
                            _newColor.ProPhotoColor.B = ImaxInv * ConvertChannel(channelB);
                            _newColor.UpdateOutPortB = updateOutPorts;
                            _forceNewColorUpdate = updateOutPorts && !reactOnlyOnInValueChanges;
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerBoxBlock.ChannelAIn)
                    {
                        success = _channelADataInPort.GetValue(
                            _channelADataInPort,
                            out long channelA,
                            out waitingForBlocks);
                        if (success && waitingForBlocks == null)
                        {
                            // Same clamping, scaling and flag rules as the red channel, applied to
                            // alpha.
                            _newColor.ProPhotoColor.A = ImaxInv * ConvertChannel(channelA);
                            _newColor.UpdateOutPortA = updateOutPorts;
                            _forceNewColorUpdate = updateOutPorts && !reactOnlyOnInValueChanges;
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerBoxBlock.VisibleIn.PortDescriptor)
                    {
                        var visiblePort = (RuntimeDataPort<bool>)GetPort(ApColorPickerBoxBlock.VisibleIn.PortDescriptor);

                        success = visiblePort.GetValue(visiblePort, out var visibleIn, out waitingForBlocks);

                        if (success && waitingForBlocks == null)
                        {
                            // Visibility bypasses the timer and is applied to the content object
                            // at once.
                            csObject.SetVisible(visibleIn);
                        }

                        // Only while rescheduling is IsVisibleOut refreshed here, from the port's
                        // current value, even when GetValue did not succeed.
                        if (_isRescheduling)
                        {
                            var outPort = GetPort(ApColorPickerBoxBlock.IsVisibleOut);
                            outPort?.SetValueFromOwner(this, visiblePort.CurrentValue);
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerBoxBlock.IsVisibleOut)
                    {
                        // A run started from the output port itself republishes the content
                        // object's own visibility, but only while rescheduling.
                        if (_isRescheduling)
                        {
                            var outPort = GetPort(ApColorPickerBoxBlock.IsVisibleOut);
                            outPort?.SetValueFromOwner(this, csObject.Data.IsVisible);
                        }
                    }
                }
            }

            return success;
        }

        /// <inheritdoc />
        protected override void OnContentObjectChanged(ApColorPickerBoxImpl oldObject, ApColorPickerBoxImpl newObject)
        {
            // Delegate
            base.OnContentObjectChanged(oldObject, newObject);

            if (newObject != null)
            {
                var csDataUpdated = false;
                // The mapping below can raise this to true. The connected inputs are then sampled
                // with output updates enabled, even when outputs follow only user interaction.
                var updateOutPorts = !GetPropertyValue(ApColorPickerBoxBlock.OutPortFollowsOnlyUserInteraction);
                ApUpdateProPhotoColor clipBoard = new ApUpdateProPhotoColor();
                // When the data maps to another content object through a GUID, that object's
                // SolidChannelValueEffect value seeds the clipboard with all four flags raised.
                if (newObject.Data.IsMappedToContentObject() &&
                    Guid.TryParse(newObject.Data.ActionGuidRgb, out var actionGuid))
                {
                    var valueEffectContentObject = RuntimeContent.GetInstance(actionGuid, true);
                    if (valueEffectContentObject != null)
                    {
                        var property =
                            valueEffectContentObject.FindPropertyByIdentifier(SolidChannelValueEffect
                            .PropertyNameValue) as RuntimeProperty<ProPhotoColor>;
                        if (property != null)
                        {
                            updateOutPorts = true;
                            clipBoard.ProPhotoColor = property.Value;
                            clipBoard.UpdateOutPortR = true;
                            clipBoard.UpdateOutPortG = true;
                            clipBoard.UpdateOutPortB = true;
                            clipBoard.UpdateOutPortA = true;
                        }
                    }
                }

                // Connected inputs are applied after the mapping, so they override it. With
                // several connections, the last one of the matching type wins.
                if (_colorDataInPort != null)
                {
                    for (var i = 0; i < _colorDataInPort.Connections.Count; i++)
                    {
                        var conn = _colorDataInPort.Connections[i];
                        if (conn.OutPort is RuntimeDataPort<ProPhotoColor> dataOutPort)
                        {
                            clipBoard.ProPhotoColor = _colorDataInPort.CurrentValue;
                            clipBoard.UpdateOutPortR = updateOutPorts;
                            clipBoard.UpdateOutPortG = updateOutPorts;
                            clipBoard.UpdateOutPortB = updateOutPorts;
                            clipBoard.UpdateOutPortA = updateOutPorts;
                            csDataUpdated = true;
                        }
                    }
                }

                // Channel inputs come after the whole colour, so each one replaces just its
                // component. A channel left unset keeps the clipboard's default component.
                if (_channelRDataInPort != null)
                {
                    for (var i = 0; i < _channelRDataInPort.Connections.Count; i++)
                    {
                        var conn = _channelRDataInPort.Connections[i];
                        if (conn.OutPort is RuntimeDataPort<long> longDataPort)
                        {
                            clipBoard.ProPhotoColor.R = ImaxInv * ConvertChannel(longDataPort.CurrentValue);
                            clipBoard.UpdateOutPortR = updateOutPorts;
                            csDataUpdated = true;
                        }
                    }
                }

                if (_channelGDataInPort != null)
                {
                    for (var i = 0; i < _channelGDataInPort.Connections.Count; i++)
                    {
                        var conn = _channelGDataInPort.Connections[i];
                        if (conn.OutPort is RuntimeDataPort<long> longDataPort)
                        {
                            clipBoard.ProPhotoColor.G = ImaxInv * ConvertChannel(longDataPort.CurrentValue);
                            clipBoard.UpdateOutPortG = updateOutPorts;
                            csDataUpdated = true;
                        }
                    }
                }

                if (_channelBDataInPort != null)
                {
                    for (var i = 0; i < _channelBDataInPort.Connections.Count; i++)
                    {
                        var conn = _channelBDataInPort.Connections[i];
                        if (conn.OutPort is RuntimeDataPort<long> longDataPort)
                        {
                            clipBoard.ProPhotoColor.B = ImaxInv * ConvertChannel(longDataPort.CurrentValue);
                            clipBoard.UpdateOutPortB = updateOutPorts;
                            csDataUpdated = true;
                        }
                    }
                }

                if (_channelADataInPort != null)
                {
                    for (var i = 0; i < _channelADataInPort.Connections.Count; i++)
                    {
                        var conn = _channelADataInPort.Connections[i];
                        if (conn.OutPort is RuntimeDataPort<long> longDataPort)
                        {
                            clipBoard.ProPhotoColor.A = ImaxInv * ConvertChannel(longDataPort.CurrentValue);
                            clipBoard.UpdateOutPortA = updateOutPorts;
                            csDataUpdated = true;
                        }
                    }
                }

                // Values are staged only when at least one output flag was raised or an input is
                // connected. A new content object with no mapping and no connected inputs keeps
                // its own colour.
                if (clipBoard.UpdateOutPortR | clipBoard.UpdateOutPortG | clipBoard.UpdateOutPortB |
                    clipBoard.UpdateOutPortA || csDataUpdated)
                {
                    // A new object's colour is staged for the timer. Flags copy through only for
                    // channels that differ by more than 0.001 from what is already staged.
                    CopyProPhotoValues(ref _newColor, clipBoard);
                    // The force makes the next timer tick resend every output for the new content
                    // object, even if the staged colour equals _lastColor; it is not raised when
                    // outputs follow only user interaction, and a pending force is kept.
                    _forceNewColorUpdate |= updateOutPorts;
                    // Only a colour taken from connected inputs is pushed to the new object right
                    // away; a colour taken from the mapping alone waits for the next tick.
                    if (csDataUpdated)
                    {
                        newObject.SetColor(_newColor.ProPhotoColor);
                    }
                }

                // Each connected bool output is applied in turn, so the last connection decides
                // the new object's visibility.
                var visibleIn = (RuntimeDataPort<bool>)GetPort(ApColorPickerBoxBlock.VisibleIn.PortDescriptor);
                if (visibleIn != null)
                {
                    for (var i = 0; i < visibleIn.Connections.Count; i++)
                    {
                        var conn = visibleIn.Connections[i];
                        if (conn.OutPort is RuntimeDataPort<bool> visibleOutPort)
                        {
                            newObject.SetVisible(visibleOutPort.CurrentValue);
                        }
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);
            ApColorPickerBoxImpl csObject = RuntimeContentObject;
            if (csObject != null)
            {
                // Connecting an input shows the upstream port's current value on the control at
                // once. It writes _lastColor directly and stages nothing in _newColor, so no
                // output flag is raised.
                if (connection.InPort.PortDescriptor == ApColorPickerBoxBlock.ColorIn)
                {
                    if (connection.OutPort is RuntimeDataPort<ProPhotoColor> doubleOutPort)
                    {
                        _lastColor.ProPhotoColor.R = doubleOutPort.CurrentValue.R;
                        _lastColor.ProPhotoColor.G = doubleOutPort.CurrentValue.G;
                        _lastColor.ProPhotoColor.B = doubleOutPort.CurrentValue.B;
                        _lastColor.ProPhotoColor.A = doubleOutPort.CurrentValue.A;
                        csObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerBoxBlock.ChannelRIn)
                {
                    // The channel is clamped and scaled as in RunInternal, and only that component
                    // of the displayed colour changes.
                    if (connection.OutPort is RuntimeDataPort<long> integerOutPort)
                    {
                        _lastColor.ProPhotoColor.R = ImaxInv * ConvertChannel(integerOutPort.CurrentValue);
                        csObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerBoxBlock.ChannelGIn)
                {
                    if (connection.OutPort is RuntimeDataPort<long> integerOutPort)
                    {
                        _lastColor.ProPhotoColor.G = ImaxInv * ConvertChannel(integerOutPort.CurrentValue);
                        csObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerBoxBlock.ChannelBIn)
                {
                    if (connection.OutPort is RuntimeDataPort<long> integerOutPort)
                    {
                        _lastColor.ProPhotoColor.B = ImaxInv * ConvertChannel(integerOutPort.CurrentValue);
                        csObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerBoxBlock.ChannelAIn)
                {
                    if (connection.OutPort is RuntimeDataPort<long> integerOutPort)
                    {
                        _lastColor.ProPhotoColor.A = ImaxInv * ConvertChannel(integerOutPort.CurrentValue);
                        csObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerBoxBlock.VisibleIn.PortDescriptor)
                {
                    // A newly connected VisibleIn applies its current state, from the property if
                    // there is one, otherwise from the port.
                    csObject.SetVisible(GetCurrentVisible());
                }
            }
        }

        /// <summary>
        /// Only VisibleIn property changes are acted on; they reach the content object straight
        /// away if one is attached.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // Delegate
            base.OnPropertyChanged(property);

            var contentObject = RuntimeContentObject;
            if (contentObject != null)
            {
                if (property.Descriptor.Identifier == ApColorPickerBoxBlock.VisibleIn.PropertyDescriptor.Identifier)
                {
                    var booleanProperty = property as RuntimeBlockProperty<bool>;
                    if (booleanProperty != null)
                    {
                        contentObject.SetVisible(booleanProperty.Value);
                    }
                }
            }
        }

        #endregion // Overrides

        #region Methods

        /// <summary>
        /// Sets each destination flag only if the source requests it and the component moves by
        /// more than 0.001, then copies all four components. For example, a destination R of 0.5
        /// and a source R of 0.5004 with its flag set leave the flag false, yet R still becomes
        /// 0.5004.
        /// </summary>
        private static void CopyProPhotoValues(ref ApUpdateProPhotoColor destination, ApUpdateProPhotoColor source)
        {
            destination.UpdateOutPortR = source.UpdateOutPortR && Math.Abs(destination.ProPhotoColor.R - source.ProPhotoColor.R) > 0.001;
            destination.UpdateOutPortG = source.UpdateOutPortG && Math.Abs(destination.ProPhotoColor.G - source.ProPhotoColor.G) > 0.001;
            destination.UpdateOutPortB = source.UpdateOutPortB && Math.Abs(destination.ProPhotoColor.B - source.ProPhotoColor.B) > 0.001;
            destination.UpdateOutPortA = source.UpdateOutPortA && Math.Abs(destination.ProPhotoColor.A - source.ProPhotoColor.A) > 0.001;

            destination.ProPhotoColor.R = source.ProPhotoColor.R;
            destination.ProPhotoColor.G = source.ProPhotoColor.G;
            destination.ProPhotoColor.B = source.ProPhotoColor.B;
            destination.ProPhotoColor.A = source.ProPhotoColor.A;
        }

        /// <summary>
        /// Called after each accepted colour input and on initialisation. For example, an input at
        /// 1,000,000 µs blocks content colour reports until about 1,200,000 µs.
        /// </summary>
        private void RefreshBlockColorUpdateUntilTime()
        {
            // block control color updates when stable to prevent color flash back
            _blockColorUpdateUntilInMicros =
                TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 200);
        }

        /// <summary>
        /// Compared against the same counter that set the deadline; once the counter passes it,
        /// content reports are staged again.
        /// </summary>
        private bool IsColorUpdateByActionPadControlBlocked()
        {
            // block control color updates if value was changed recently
            return _blockColorUpdateUntilInMicros > HighResolutionCounter.Microseconds;
        }

        /// <summary>
        /// Events from content objects other than the current one are ignored, so a replaced object
        /// cannot drive this block.
        /// </summary>
        private void HandleRuntimeContentPropertyChanged(object sender,  ValueEventArgs<RuntimeProperty> e)
        {
            var cs = RuntimeContentObject;
            if (cs != null)
            {
                if (cs == e.Value.OwnerObject)
                {
                    if (e.Value.Description == ApRect.PropertyVisible)
                    {
                        var outPort = GetPort(ApColorPickerBoxBlock.IsVisibleOut);
                        if (outPort != null)
                        {
                            var runtimeProperty = e.Value;
                            outPort.SetValueFromOwner(this, runtimeProperty.Value);
                        }
                    }
                    else if (e.Value.Description == ApBasicColorPicker.PropertyColor)
                    {
                        // A reported colour is staged with every flag requested. It neither raises
                        // the force nor extends the window, so outputs change only for channels
                        // that moved by more than 0.001.
                        if (!IsColorUpdateByActionPadControlBlocked())
                        {
                            var contentObject = e.Value;
                            // The type test skips a value that is null or not a ProPhotoColor.
                            if (contentObject.Value is ProPhotoColor)
                            {
                                ApUpdateProPhotoColor clipBoard = new ApUpdateProPhotoColor();
                                clipBoard.ProPhotoColor = (ProPhotoColor)contentObject.Value;
                                clipBoard.UpdateOutPortR = true;
                                clipBoard.UpdateOutPortG = true;
                                clipBoard.UpdateOutPortB = true;
                                clipBoard.UpdateOutPortA = true;
                                CopyProPhotoValues(ref _newColor, clipBoard);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The VisibleIn property wins over the port, and the result is true when neither exists.
        /// </summary>
        private bool GetCurrentVisible()
        {
            var visible = true;
            var visibleProperty =
                GetProperty(ApColorPickerBoxBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;
            if (visibleProperty != null)
            {
                visible = visibleProperty.Value;
            }
            else
            {
                var visibleDataPort = (RuntimeDataPort<bool>)GetPort(ApColorPickerBoxBlock.VisibleIn.PortDescriptor);
                if (visibleDataPort != null)
                {
                    visible = visibleDataPort.CurrentValue;
                }
            }

            return visible;
        }

        /// <summary>
        /// Clamps any long into 0..255, so values out of range saturate instead of wrapping in the
        /// byte cast. For example, 256 gives 255.
        /// </summary>
        private static byte ConvertChannel(long channel)
        {
            if (channel < byte.MinValue)
            {
                return byte.MinValue;
            }

            if (channel > byte.MaxValue)
            {
                return byte.MaxValue;
            }

            return (byte)channel;
        }
        #endregion // Methods
    }
}
