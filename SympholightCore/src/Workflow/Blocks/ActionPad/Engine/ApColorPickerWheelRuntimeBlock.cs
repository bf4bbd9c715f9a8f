// ReSharper disable CheckNamespace

using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using Torverex.Scripting.Compatibility;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Mirrors a color-wheel control into workflow ports and feeds workflow inputs back into the
    /// wheel. A whole-color in port and four 0..255 channel in ports write a pending color,
    /// _newColor, from RunInternal. The control's own color changes reach the same field through
    /// the runtime content's PropertyChanged event. Each timer tick compares the pending color with
    /// _lastColor, shows it on the control and writes the color and channel out ports whose flags
    /// are set. _forceNewColorUpdate makes one tick publish every output, and a 200 ms window after
    /// each programmatic change keeps the wheel's echo from being taken as user input. Visibility
    /// is passed from the VisibleIn property or port to the control, and from the control's visible
    /// property to IsVisibleOut.
    /// </summary>
    internal sealed class ApColorPickerWheelRuntimeBlock : ContentBasedRuntimeBlock<ApColorPickerWheelImpl>
    {
        /// <summary>
        /// Channels travel on ports as 0..255 integers and on the control as 0..1 floats. Imax
        /// scales outward and ImaxInv inward by multiplication, so 255 * ImaxInv gives 1.0 and 0.5
        /// * Imax gives 127.5.
        /// </summary>
        private const float Imax = 255f;
        private const float ImaxInv = 1f / Imax;

        /// <summary>
        /// These in ports are resolved once in the constructor. RunInternal reads them when they
        /// start a run, and OnContentObjectChanged walks their connections to seed a newly attached
        /// control.
        /// </summary>
        private readonly RuntimeDataPort<ProPhotoColor> _colorDataInPort;
        private readonly RuntimeDataPort<long> _channelRDataInPort;
        private readonly RuntimeDataPort<long> _channelGDataInPort;
        private readonly RuntimeDataPort<long> _channelBDataInPort;
        private readonly RuntimeDataPort<long> _channelADataInPort;

        /// <summary>
        /// Set by OnInitialized, by input runs and by content changes. It is cleared only at the
        /// end of a timer tick that found a control, so it stays pending while no control is
        /// attached.
        /// </summary>
        private bool _forceNewColorUpdate;
        /// <summary>
        /// A deadline in HighResolutionCounter microseconds that stays at zero until the first
        /// refresh. Until then, color changes coming from the control are accepted.
        /// </summary>
        private long _blockColorUpdateUntilInMicros = 0;

        /// <summary>
        /// _lastColor holds what the control shows and the outputs last received, and _newColor
        /// holds the target for the next tick. Their per-channel flags decide which out ports fire.
        /// </summary>
        private ApUpdateProPhotoColor _lastColor;
        private ApUpdateProPhotoColor _newColor;

        public ApColorPickerWheelRuntimeBlock(RuntimeWorkflowModel owner,
                                              INotifyInitialized notifyInitialized,
                                              RuntimeContent runtimeContent,
                                              Guid blockId,
                                              object designTimeBlockIdentifier,
                                              string targetId,
                                              WorkflowScheduleModes scheduleMode,
                                              Guid scheduleInstance)
            : base(owner,
                   notifyInitialized,
                   ApColorPickerWheelBlock.Type,
                   runtimeContent,
                   blockId,
                   designTimeBlockIdentifier,
                   scheduleMode,
                   scheduleInstance,
                   targetId)
        {
            // The whole-color port needs an explicit cast here, while the channel ports are
            // assigned straight from GetPort.
            _colorDataInPort = (RuntimeDataPort<ProPhotoColor>) GetPort(ApColorPickerWheelBlock.ColorIn);
            _channelRDataInPort = GetPort(ApColorPickerWheelBlock.ChannelRIn);
            _channelGDataInPort = GetPort(ApColorPickerWheelBlock.ChannelGIn);
            _channelBDataInPort = GetPort(ApColorPickerWheelBlock.ChannelBIn);
            _channelADataInPort = GetPort(ApColorPickerWheelBlock.ChannelAIn);

            // Both colors start black, so the first tick sees no difference unless OnInitialized's
            // forced update or an input has run by then.
            _lastColor.ProPhotoColor = ProPhotoColors.Black;
            _newColor.ProPhotoColor = ProPhotoColors.Black;

            // The handler receives property changes for the whole runtime content and filters by
            // owner. OnDestroy removes the subscription.
            RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }


        /// <summary>
        /// The handler is detached before the base teardown, and only when RuntimeContent still
        /// exists.
        /// </summary>
        protected override void OnDestroy()
        {
            if (RuntimeContent != null)
            {
                RuntimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// When the VisibleIn property is created, its value is copied straight to IsVisibleOut, so
        /// the output shows the bound value before any run. The cast assumes the property is
        /// boolean.
        /// </summary>
        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            if (property.Descriptor.Identifier == ApColorPickerWheelBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                RuntimeBlockProperty<bool> typedProperty = (RuntimeBlockProperty<bool>) property;
                RuntimeDataPort runtimeDataPort = GetPort(ApColorPickerWheelBlock.IsVisibleOut);
                if (runtimeDataPort != null)
                {
                    runtimeDataPort.SetValueFromOwner(this, typedProperty.Value);
                }
            }
        }

        /// <summary>
        /// This is the port-side counterpart of OnPropertyCreated. When the VisibleIn port appears,
        /// its current value is copied to IsVisibleOut.
        /// </summary>
        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            if (port.PortDescriptor == ApColorPickerWheelBlock.VisibleIn.PortDescriptor)
            {
                RuntimeDataPort runtimeDataPort = port as RuntimeDataPort;
                if (runtimeDataPort != null)
                {
                    RuntimeDataPort runtimeDataPortOut = GetPort(ApColorPickerWheelBlock.IsVisibleOut);
                    if (runtimeDataPortOut != null)
                    {
                        runtimeDataPortOut.SetValueFromOwner(this, runtimeDataPort.CurrentValue);
                    }
                }
            }
        }

        /// <summary>
        /// Requests a forced publish for the first tick and opens the 200 ms echo window, so
        /// property changes the control raises during start-up are not read as user picks.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            _forceNewColorUpdate = true;
            RefreshBlockColorUpdateUntilTime();

            RuntimeDataPort runtimeDataPortVisibleOut = GetPort(ApColorPickerWheelBlock.IsVisibleOut);
            // GetProperty needs the base content-object type. The null-conditional yields null
            // when no control is attached, and IsVisibleOut then keeps its own current value.
            RuntimeProperty runtimePropertyVis = ((RuntimeContentObject) RuntimeContentObject)?.GetProperty(ApRect.PropertyVisible);
            if (runtimeDataPortVisibleOut != null)
            {
                runtimeDataPortVisibleOut.SetValueFromOwner(this, runtimePropertyVis != null ? runtimePropertyVis.Value : runtimeDataPortVisibleOut.CurrentValue);
            }
        }

        /// <summary>
        /// All output writes happen here, driven by the comparison of _newColor against _lastColor
        /// and by the one-shot force flag.
        /// </summary>
        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);

            // The wheel and outputs are only touched from the timer tick, so several input changes
            // arriving between ticks collapse into one SetColor call and one round of port
            // updates.
            if (!_newColor.Equals(_lastColor) || _forceNewColorUpdate)
            {
                // Without a control nothing is shown or sent. The pending color and the force flag
                // survive until a later tick finds a control.
                ApColorPickerWheelImpl contentObject = RuntimeContentObject;
                if (contentObject != null)
                {
                    // Copying into _lastColor computes the per-channel update flags by comparing
                    // against the previously shown color, so a channel only counts as changed if
                    // it moved by more than 0.001.
                    CopyProPhotoValues(ref _lastColor, _newColor);
                    // The control is updated on every tick that passes the check above, even when
                    // no channel moved past the 0.001 threshold.
                    contentObject.SetColor(_lastColor.ProPhotoColor);

                    RuntimeDataPort runtimeDataPort;
                    // The whole-color output fires when any channel changed or a publish is
                    // forced. Its flags are not cleared here, because each channel block below
                    // clears its own.
                    if (_lastColor.UpdateOutPortR || _lastColor.UpdateOutPortG || _lastColor.UpdateOutPortB || _lastColor.UpdateOutPortA || _forceNewColorUpdate)
                    {
                        runtimeDataPort = GetPort(ApColorPickerWheelBlock.ColorOut) as RuntimeDataPort;
                        if (runtimeDataPort != null)
                        {
                            runtimeDataPort.SetValueFromOwner(this, _lastColor.ProPhotoColor);
                        }
                    }

                    long convertedChannel;
                    if (_lastColor.UpdateOutPortR || _forceNewColorUpdate)
                    {
                        // Channels are floats in 0..1 scaled to 0..255 and truncated, not rounded;
                        // for example 0.5 * 255 = 127.5 becomes 127. The byte cast wraps values
                        // outside 0..1 rather than clamping them.
                        convertedChannel = (byte) (_lastColor.ProPhotoColor.R * Imax);
                        // Clearing the flag on _lastColor after sending keeps the next tick from
                        // resending the same channel while _newColor is unchanged.
                        _lastColor.UpdateOutPortR = false;
                        runtimeDataPort = GetPort(ApColorPickerWheelBlock.ChannelROut);
                        if (runtimeDataPort != null)
                        {
                            runtimeDataPort.SetValueFromOwner(this, convertedChannel);
                        }
                    }

                    if (_lastColor.UpdateOutPortG || _forceNewColorUpdate)
                    {
                        convertedChannel = (byte) (_lastColor.ProPhotoColor.G * Imax);
                        _lastColor.UpdateOutPortG = false;
                        runtimeDataPort = GetPort(ApColorPickerWheelBlock.ChannelGOut);
                        if (runtimeDataPort != null)
                        {
                            runtimeDataPort.SetValueFromOwner(this, convertedChannel);
                        }
                    }

                    if (_lastColor.UpdateOutPortB || _forceNewColorUpdate)
                    {
                        convertedChannel = (byte) (_lastColor.ProPhotoColor.B * Imax);
                        _lastColor.UpdateOutPortB = false;
                        runtimeDataPort = GetPort(ApColorPickerWheelBlock.ChannelBOut);
                        if (runtimeDataPort != null)
                        {
                            runtimeDataPort.SetValueFromOwner(this, convertedChannel);
                        }
                    }

                    if (_lastColor.UpdateOutPortA || _forceNewColorUpdate)
                    {
                        // Alpha follows the same truncation, so A = 1.0 gives 255 and A = 0.2
                        // gives 51.
                        convertedChannel = (byte) (_lastColor.ProPhotoColor.A * Imax);
                        _lastColor.UpdateOutPortA = false;
                        runtimeDataPort = GetPort(ApColorPickerWheelBlock.ChannelAOut);
                        if (runtimeDataPort != null)
                        {
                            runtimeDataPort.SetValueFromOwner(this, convertedChannel);
                        }
                    }

                    // The forced update is one-shot: it makes every output port fire once on this
                    // tick regardless of the per-channel flags.
                    _forceNewColorUpdate = false;
                }
            }
        }

        /// <summary>
        /// Dispatches on the descriptor that started the run. A missing control returns false, and
        /// a run without initiator returns true and does nothing. Otherwise the result is whatever
        /// the port's GetValue reported, and waitingForBlocks carries its wait list back to the
        /// scheduler.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            bool runResult = false;

            ApColorPickerWheelImpl contentObject = RuntimeContentObject;
            if (contentObject != null)
            {
                runResult = true;

                if (initiator != null && initiatorDescriptor != null)
                {
                    // The property is negated here, so a true "OutPortFollowsOnlyUserInteraction"
                    // yields false: input-driven changes then do not mark the output ports for
                    // update, and only wheel interaction reaches them.
                    bool outPortFollowsOnlyUserInteraction = !GetPropertyValue(ApColorPickerWheelBlock.OutPortFollowsOnlyUserInteraction);
                    // When true, the force flag below stays false, so an input sent again with the
                    // same value fires no outputs, because the difference check in
                    // CopyProPhotoValues clears the flags.
                    bool reactOnlyOnInValueChanges = GetPropertyValue(ApColorPickerWheelBlock.ReactOnlyOnInValueChanges);
                    // Starts with all four flags false and a default color; the branch below fills
                    // both.
                    ApUpdateProPhotoColor updateProPhotoColor = default(ApUpdateProPhotoColor);
                    if (initiatorDescriptor == ApColorPickerWheelBlock.ColorIn)
                    {
                        // A value is applied only when GetValue succeeded and left no blocks to
                        // wait for. Otherwise the run result or wait list is passed straight back.
                        runResult = _colorDataInPort.GetValue(_colorDataInPort, out updateProPhotoColor.ProPhotoColor, out waitingForBlocks);
                        if (runResult && waitingForBlocks == null)
                        {
                            updateProPhotoColor.UpdateOutPortR = outPortFollowsOnlyUserInteraction;
                            updateProPhotoColor.UpdateOutPortG = outPortFollowsOnlyUserInteraction;
                            updateProPhotoColor.UpdateOutPortB = outPortFollowsOnlyUserInteraction;
                            updateProPhotoColor.UpdateOutPortA = outPortFollowsOnlyUserInteraction;
                            // This copy compares against the pending color, not the shown one. For
                            // example, pending R 0.40 and input R 0.40 leaves the R flag false,
                            // while input R 0.60 sets it.
                            CopyProPhotoValues(ref _newColor, updateProPhotoColor);
                            // A forced update is requested only when input changes should reach
                            // the outputs and the block is not limited to reacting on actual value
                            // changes.
                            _forceNewColorUpdate = outPortFollowsOnlyUserInteraction && !reactOnlyOnInValueChanges;
                            // Starting the block window keeps the wheel's own property-changed
                            // echo of this programmatic color from being taken as a user change
                            // for the next 200 ms.
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerWheelBlock.ChannelRIn)
                    {
                        // Unlike the whole-color branch, a channel input writes its one component
                        // into _newColor directly and sets that flag without a difference check.
                        // The tick's copy into _lastColor then drops the flag if the channel did
                        // not really move.
                        long channelR;
                        runResult = _channelRDataInPort.GetValue(_channelRDataInPort, out channelR, out waitingForBlocks);
                        if (runResult && waitingForBlocks == null)
                        {
                            // The channel value is clamped to 0..255 and then scaled to 0..1; for
                            // example 128 gives 128 / 255 ≈ 0.502, and 300 is clamped to 255,
                            // giving 1.0.
                            _newColor.ProPhotoColor.R = ImaxInv * ConvertChannel(channelR);
                            _newColor.UpdateOutPortR = outPortFollowsOnlyUserInteraction;
                            _forceNewColorUpdate = outPortFollowsOnlyUserInteraction && !reactOnlyOnInValueChanges;
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerWheelBlock.ChannelGIn)
                    {
                        // Same steps as the R branch, applied to green only.
                        long channelG;
                        runResult = _channelGDataInPort.GetValue(_channelGDataInPort, out channelG, out waitingForBlocks);
                        if (runResult && waitingForBlocks == null)
                        {
                            _newColor.ProPhotoColor.G = ImaxInv * ConvertChannel(channelG);
                            _newColor.UpdateOutPortG = outPortFollowsOnlyUserInteraction;
                            _forceNewColorUpdate = outPortFollowsOnlyUserInteraction && !reactOnlyOnInValueChanges;
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerWheelBlock.ChannelBIn)
                    {
                        // Same steps as the R branch, applied to blue only.
                        long channelB;
                        runResult = _channelBDataInPort.GetValue(_channelBDataInPort, out channelB, out waitingForBlocks);
                        if (runResult && waitingForBlocks == null)
                        {
                            _newColor.ProPhotoColor.B = ImaxInv * ConvertChannel(channelB);
                            _newColor.UpdateOutPortB = outPortFollowsOnlyUserInteraction;
                            _forceNewColorUpdate = outPortFollowsOnlyUserInteraction && !reactOnlyOnInValueChanges;
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerWheelBlock.ChannelAIn)
                    {
                        // Same steps as the R branch, applied to alpha only.
                        long channelA;
                        runResult = _channelADataInPort.GetValue(_channelADataInPort, out channelA, out waitingForBlocks);
                        if (runResult && waitingForBlocks == null)
                        {
                            _newColor.ProPhotoColor.A = ImaxInv * ConvertChannel(channelA);
                            _newColor.UpdateOutPortA = outPortFollowsOnlyUserInteraction;
                            _forceNewColorUpdate = outPortFollowsOnlyUserInteraction && !reactOnlyOnInValueChanges;
                            RefreshBlockColorUpdateUntilTime();
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerWheelBlock.VisibleIn.PortDescriptor)
                    {
                        // The visibility input is applied to the control only. IsVisibleOut is not
                        // written in this branch.
                        RuntimeDataPort<bool> portIsVisible = (RuntimeDataPort<bool>) GetPort(ApColorPickerWheelBlock.VisibleIn.PortDescriptor);
                        bool visibleValue;
                        runResult = portIsVisible.GetValue(portIsVisible, out visibleValue, out waitingForBlocks);
                        if (runResult && waitingForBlocks == null)
                        {
                            contentObject.SetVisible(visibleValue);
                        }
                    }
                    else if (initiatorDescriptor == ApColorPickerWheelBlock.IsVisibleOut && _isRescheduling)
                    {
                        RuntimeDataPort<bool> runtimeDataPortIsVisibleOut = GetPort(ApColorPickerWheelBlock.IsVisibleOut);
                        if (runtimeDataPortIsVisibleOut != null)
                        {
                            runtimeDataPortIsVisibleOut.SetValueFromOwner(this, contentObject.Data.IsVisible);
                        }
                    }
                }
            }

            // ReSharper disable once InvertIf
            return runResult;
        }

        /// <summary>
        /// Seeds the pending color for a newly attached control in a fixed order. The mapped
        /// object's solid color comes first, then the whole-color input, then each channel input,
        /// so every later source overwrites earlier ones component by component. Finally, the
        /// visibility from connected inputs is applied.
        /// </summary>
        protected override void OnContentObjectChanged(ApColorPickerWheelImpl oldObject, ApColorPickerWheelImpl newObject)
        {
            base.OnContentObjectChanged(oldObject, newObject);

            if (newObject != null)
            {
                bool outPortFollows = !GetPropertyValue(ApColorPickerWheelBlock.OutPortFollowsOnlyUserInteraction);
                bool forceColorUpdate = false;

                // The flags start false, so if nothing is mapped and no input is connected, the
                // block leaves _newColor untouched below.
                ApUpdateProPhotoColor tmpNewColor = new ApUpdateProPhotoColor();

                // When the control is mapped to another content object, that object's solid
                // channel color becomes the starting color, and all outputs are marked to follow
                // it regardless of the block property.
                if (newObject.Data.IsMappedToContentObject() && Guid.TryParse(newObject.Data.ActionGuidRgb, out Guid contentGuid))
                {
                    // If the parsed identifier finds no instance, or the instance lacks the solid
                    // channel value property, no mapped starting color is taken.
                    RuntimeContentObject rcObj = RuntimeContent.GetInstance(contentGuid, true);
                    if (rcObj != null)
                    {
                        RuntimeProperty<ProPhotoColor> runtimeProperty = (RuntimeProperty<ProPhotoColor>) rcObj.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue);
                        if (runtimeProperty != null)
                        {
                            // ReSharper disable PossibleInvalidOperationException
                            outPortFollows = true;
                            tmpNewColor.ProPhotoColor = runtimeProperty.Value;
                            tmpNewColor.UpdateOutPortR = true;
                            tmpNewColor.UpdateOutPortG = true;
                            tmpNewColor.UpdateOutPortB = true;
                            tmpNewColor.UpdateOutPortA = true;
                        }
                    }
                }

                if (_colorDataInPort != null)
                {
                    // Connected inputs are applied after the mapped color, so they override it;
                    // with several connections on one port, the last matching one wins.
                    for (int i = 0; i < _colorDataInPort.Connections.Count; i++)
                    {
                        RuntimeConnection connection = _colorDataInPort.Connections[i];
                        if (connection.OutPort is RuntimeDataPort<ProPhotoColor> outPortColor)
                        {
                            // This reads the in port's own current value, whereas the channel
                            // loops below read the connected out port's value.
                            tmpNewColor.ProPhotoColor = _colorDataInPort.CurrentValue;
                            tmpNewColor.UpdateOutPortR = outPortFollows;
                            tmpNewColor.UpdateOutPortG = outPortFollows;
                            tmpNewColor.UpdateOutPortB = outPortFollows;
                            tmpNewColor.UpdateOutPortA = outPortFollows;
                            forceColorUpdate = true;
                        }
                    }
                }

                // Each channel input overrides just its component with the connected out port's
                // value, clamped and scaled. For example, 64 becomes 64 / 255 ≈ 0.251 and -10
                // becomes 0.
                if (_channelRDataInPort != null)
                {
                    for (int i = 0; i < _channelRDataInPort.Connections.Count; i++)
                    {
                        RuntimeConnection connection = _channelRDataInPort.Connections[i];
                        if (connection.OutPort is RuntimeDataPort<long> outPortChannelR)
                        {
                            tmpNewColor.ProPhotoColor.R = ImaxInv * ConvertChannel(outPortChannelR.CurrentValue);
                            tmpNewColor.UpdateOutPortR = outPortFollows;
                            forceColorUpdate = true;
                        }
                    }
                }

                if (_channelGDataInPort != null)
                {
                    for (int i = 0; i < _channelGDataInPort.Connections.Count; i++)
                    {
                        RuntimeConnection connection = _channelGDataInPort.Connections[i];
                        if (connection.OutPort is RuntimeDataPort<long> outPortChannelG)
                        {
                            tmpNewColor.ProPhotoColor.G = ImaxInv * ConvertChannel(outPortChannelG.CurrentValue);
                            tmpNewColor.UpdateOutPortG = outPortFollows;
                            forceColorUpdate = true;
                        }
                    }
                }

                if (_channelBDataInPort != null)
                {
                    for (int i = 0; i < _channelBDataInPort.Connections.Count; i++)
                    {
                        RuntimeConnection connection = _channelBDataInPort.Connections[i];
                        if (connection.OutPort is RuntimeDataPort<long> outPortChannelB)
                        {
                            tmpNewColor.ProPhotoColor.B = ImaxInv * ConvertChannel(outPortChannelB.CurrentValue);
                            tmpNewColor.UpdateOutPortB = outPortFollows;
                            forceColorUpdate = true;
                        }
                    }
                }

                if (_channelADataInPort != null)
                {
                    for (int i = 0; i < _channelADataInPort.Connections.Count; i++)
                    {
                        RuntimeConnection connection = _channelADataInPort.Connections[i];
                        if (connection.OutPort is RuntimeDataPort<long> outPortChannelA)
                        {
                            tmpNewColor.ProPhotoColor.A = ImaxInv * ConvertChannel(outPortChannelA.CurrentValue);
                            tmpNewColor.UpdateOutPortA = outPortFollows;
                            forceColorUpdate = true;
                        }
                    }
                }

                // Nothing is copied when no source set a flag and no input connection was found,
                // so the previous pending color stays.
                if (tmpNewColor.UpdateOutPortR || tmpNewColor.UpdateOutPortG
                                               || tmpNewColor.UpdateOutPortB || tmpNewColor.UpdateOutPortA || forceColorUpdate)
                {
                    // The flags are recomputed against the current pending color, so channels
                    // equal to it within 0.001 lose their flag.
                    CopyProPhotoValues(ref _newColor, tmpNewColor);
                    // Forcing the update makes the next timer tick publish every output once, so
                    // outputs match the new control right after it is attached; not when outputs
                    // follow only user interaction.
                    _forceNewColorUpdate |= outPortFollows;

                    // The color is pushed to the control immediately only when a connected input
                    // supplied it; a color taken only from the mapped object waits for the timer
                    // tick.
                    if (forceColorUpdate)
                    {
                        newObject.SetColor(_newColor.ProPhotoColor);
                    }
                }

                // Each connected boolean out port is applied in turn, so with several connections
                // the last one decides visibility.
                RuntimeDataPort<bool> portIsVisible = (RuntimeDataPort<bool>) GetPort(ApColorPickerWheelBlock.VisibleIn.PortDescriptor);
                if (portIsVisible != null)
                {
                    for (int i2 = 0; i2 < portIsVisible.Connections.Count; i2++)
                    {
                        RuntimeConnection connection = portIsVisible.Connections[i2];
                        if (connection.OutPort is RuntimeDataPort<bool> outPortIsVisible)
                        {
                            newObject.SetVisible(outPortIsVisible.CurrentValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a new connection, the upstream current value is shown on the control at once. Only
        /// _lastColor is changed here, and _newColor keeps its previous value.
        /// </summary>
        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);

            ApColorPickerWheelImpl contentObject = RuntimeContentObject;
            if (contentObject != null)
            {
                if (connection.InPort.PortDescriptor == ApColorPickerWheelBlock.ColorIn)
                {
                    RuntimeDataPort<ProPhotoColor> portColor = connection.OutPort as RuntimeDataPort<ProPhotoColor>;
                    if (portColor != null)
                    {
                        // Writing _lastColor directly on connect shows the upstream value
                        // immediately but sets no update flags, so no output port fires for it
                        // until a later change.
                        _lastColor.ProPhotoColor.R = portColor.CurrentValue.R;
                        _lastColor.ProPhotoColor.G = portColor.CurrentValue.G;
                        _lastColor.ProPhotoColor.B = portColor.CurrentValue.B;
                        _lastColor.ProPhotoColor.A = portColor.CurrentValue.A;
                        contentObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerWheelBlock.ChannelRIn)
                {
                    RuntimeDataPort<long> portChannelR = connection.OutPort as RuntimeDataPort<long>;
                    if (portChannelR != null)
                    {
                        // Only the connected component of _lastColor changes, clamped and scaled.
                        // For example, an upstream 255 sets the component to 1.0 and leaves the
                        // other three as they were.
                        _lastColor.ProPhotoColor.R = ImaxInv * ConvertChannel(portChannelR.CurrentValue);
                        contentObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerWheelBlock.ChannelGIn)
                {
                    RuntimeDataPort<long> portChannelG = connection.OutPort as RuntimeDataPort<long>;
                    if (portChannelG != null)
                    {
                        _lastColor.ProPhotoColor.G = ImaxInv * ConvertChannel(portChannelG.CurrentValue);
                        contentObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerWheelBlock.ChannelBIn)
                {
                    RuntimeDataPort<long> portChannelB = connection.OutPort as RuntimeDataPort<long>;
                    if (portChannelB != null)
                    {
                        _lastColor.ProPhotoColor.B = ImaxInv * ConvertChannel(portChannelB.CurrentValue);
                        contentObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerWheelBlock.ChannelAIn)
                {
                    RuntimeDataPort<long> portChannelA = connection.OutPort as RuntimeDataPort<long>;
                    if (portChannelA != null)
                    {
                        _lastColor.ProPhotoColor.A = ImaxInv * ConvertChannel(portChannelA.CurrentValue);
                        contentObject.SetColor(_lastColor.ProPhotoColor);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApColorPickerWheelBlock.VisibleIn.PortDescriptor)
                {
                    // Visibility on connect comes from GetCurrentVisible, which prefers the
                    // VisibleIn property over the newly connected port.
                    contentObject.SetVisible(GetCurrentVisible());
                }
            }
        }

        /// <summary>
        /// Only the VisibleIn property is handled, and only while a control is attached. Its new
        /// value is pushed to the control's visibility.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            ApColorPickerWheelImpl contentObject = RuntimeContentObject;
            if (contentObject != null)
            {
                if (property.Descriptor.Identifier == ApColorPickerWheelBlock.VisibleIn.PropertyDescriptor.Identifier && property as RuntimeBlockProperty<bool> is RuntimeBlockProperty<bool> typedProperty)
                {
                    contentObject.SetVisible(typedProperty.Value);
                }
            }
        }

        /// <summary>
        /// Merges a source color into a destination and recomputes the per-channel flags. Flags are
        /// replaced, not combined, so a pending flag is cleared when a later copy brings the same
        /// value. For example, destination R 0.5 and source R 0.5004 with its flag set gives
        /// 0.0004, which is not above 0.001, so the flag becomes false while R is still stored as
        /// 0.5004.
        /// </summary>
        private static void CopyProPhotoValues(ref ApUpdateProPhotoColor destination, ApUpdateProPhotoColor source)
        {
            // A channel's flag is set only when the source requests it and the value actually
            // differs from the destination by more than 0.001, about a quarter of one 0..255 step.
            // The flags must be computed before the values are overwritten below.
            destination.UpdateOutPortR = source.UpdateOutPortR && Math.Abs(destination.ProPhotoColor.R - source.ProPhotoColor.R) > 0.001;
            destination.UpdateOutPortG = source.UpdateOutPortG && Math.Abs(destination.ProPhotoColor.G - source.ProPhotoColor.G) > 0.001;
            destination.UpdateOutPortB = source.UpdateOutPortB && Math.Abs(destination.ProPhotoColor.B - source.ProPhotoColor.B) > 0.001;
            destination.UpdateOutPortA = source.UpdateOutPortA && Math.Abs(destination.ProPhotoColor.A - source.ProPhotoColor.A) > 0.001;

            // Values are copied whether or not the flag was set, so changes too small to flag
            // still update the stored color.
            destination.ProPhotoColor.R = source.ProPhotoColor.R;
            destination.ProPhotoColor.G = source.ProPhotoColor.G;
            destination.ProPhotoColor.B = source.ProPhotoColor.B;
            destination.ProPhotoColor.A = source.ProPhotoColor.A;
        }

        /// <summary>
        /// Each call moves the deadline to 200 ms after now. A steady stream of inputs therefore
        /// keeps the control's color changes ignored until 200 ms after the last input.
        /// </summary>
        private void RefreshBlockColorUpdateUntilTime()
        {
            // Changes made to the control's color property are ignored until 200 ms from now, so
            // the echo of a color set by the block is not reported back as a user change.
            _blockColorUpdateUntilInMicros = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 200);
        }

        /// <summary>
        /// True while the deadline lies ahead of the current counter value. With the initial zero
        /// it is false.
        /// </summary>
        private bool IsColorUpdateByActionPadControlBlocked()
        {
            return _blockColorUpdateUntilInMicros > HighResolutionCounter.Microseconds;
        }

        /// <summary>
        /// Handles two properties of the block's own control: visibility, which is forwarded to
        /// IsVisibleOut at once, and color, which becomes the pending color unless the echo window
        /// is open.
        /// </summary>
        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> e)
        {
            ApColorPickerWheelImpl contentObject = RuntimeContentObject;
            // The event is raised for every property in the runtime content, so only properties
            // owned by this block's control are handled.
            if (contentObject != null && contentObject == e.Value.OwnerObject)
            {
                // Properties are matched by descriptor identity, not by name.
                if (ReferenceEquals(e.Value.Description, ApRect.PropertyVisible))
                {
                    RuntimeDataPort runtimeDataPort = GetPort(ApColorPickerWheelBlock.IsVisibleOut);
                    if (runtimeDataPort != null)
                    {
                        RuntimeProperty runtimeProperty = e.Value;
                        runtimeDataPort.SetValueFromOwner(this, runtimeProperty.Value);
                    }
                }
                else if (ReferenceEquals(e.Value.Description, ApBasicColorPicker.PropertyColor) && !IsColorUpdateByActionPadControlBlocked())
                {
                    RuntimeProperty runtimeProperty = e.Value;
                    // Color values of any other type are ignored.
                    if (runtimeProperty.Value is ProPhotoColor)
                    {
                        ApUpdateProPhotoColor tmpNewColor;
                        tmpNewColor.ProPhotoColor = (ProPhotoColor) runtimeProperty.Value;
                        tmpNewColor.UpdateOutPortR = true;
                        tmpNewColor.UpdateOutPortG = true;
                        tmpNewColor.UpdateOutPortB = true;
                        tmpNewColor.UpdateOutPortA = true;
                        // Only _newColor is updated here; the timer tick later shows the color and
                        // writes the outputs, and no forced update is set, so unchanged channels
                        // stay silent.
                        CopyProPhotoValues(ref _newColor, tmpNewColor);
                    }
                }
            }
        }

        /// <summary>
        /// A bound visibility property takes precedence over the in port's value; if neither
        /// exists, the control counts as visible.
        /// </summary>
        private bool GetCurrentVisible()
        {
            // Defaults to visible when the block has neither the VisibleIn property nor its port.
            bool setVisible = true;
            RuntimeBlockProperty<bool> property = GetProperty(ApColorPickerWheelBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;
            if (property != null)
            {
                setVisible = property.Value;
            }
            else
            {
                // When the property is absent, the VisibleIn port's current value decides.
                RuntimeDataPort<bool> inPort = (RuntimeDataPort<bool>) GetPort(ApColorPickerWheelBlock.VisibleIn.PortDescriptor);
                if (inPort != null)
                {
                    setVisible = inPort.CurrentValue;
                }
            }
            return setVisible;
        }

        /// <summary>
        /// Input channel values are clamped to 0..255 so the later scaling by 1/255 stays within
        /// 0..1, with negatives mapping to 0 and larger values to 255.
        /// </summary>
        private static byte ConvertChannel(long channel)
        {
            // For example, -5 gives 0, 300 gives 255 and 42 stays 42, so the cast below never
            // truncates a value.
            if (channel < 0)
            {
                return 0;
            }

            if (channel > 255)
            {
                return 255;
            }

            return (byte) channel;
        }
    }
}
