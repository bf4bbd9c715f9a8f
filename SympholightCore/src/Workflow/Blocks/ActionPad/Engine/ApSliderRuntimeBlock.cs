/*
 * Connects a slider control held in the runtime content to a workflow block. A value arriving on
 * Input moves the fader. Fader changes, whether from the UI or from Input, are sent to Output as a
 * double or an Int64, depending on the output port's data type. Visibility comes from the
 * VisibleIn property or port and is mirrored on IsVisibleOut. The constructor subscribes to the
 * content's PropertyChanged event and OnDestroy unsubscribes. The lifecycle hooks push the values
 * that exist once ports, properties, connections or the content object appear, OnInitialized
 * resets the outputs to false and 0, and RunInternal handles scheduled Input, VisibleIn,
 * IsVisibleOut and Output runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Torverex.Content;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    /// <summary>
    /// Runtime side of the ApSliderBlock type, working on an ApSliderImpl content object that the
    /// base class exposes as RuntimeContentObject, which may be null.
    /// </summary>
    internal sealed class ApSliderRuntimeBlock : ContentBasedRuntimeBlock<ApSliderImpl>
    {
        /// <summary>
        /// Set to true in OnModelUpdateEnded and not cleared anywhere here. Once it is set,
        /// OnContentObjectChanged with an unconnected Input resets the fader to 0 and sends 0,
        /// instead of sending the fader's stored value.
        /// </summary>
        private bool _doPreventFirstOutValueInitializing;

        /// <summary>
        /// True only while RunInternal calls UpdateFaderPropertyValue for an Input value. If the
        /// content property event is raised inside that call, the handler can tell that the fader
        /// change came from Input rather than from the UI.
        /// </summary>
        private bool _valueChangeFromOwnInput;

        public ApSliderRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
                                          RuntimeContent runtimeContent, Guid blockId, object designTimeBlockIdentifier,
                                          WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId) :
                                          base(owner, notifyInitialized, ApSliderBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _valueChangeFromOwnInput = false;
            // The handler stays attached for the block's lifetime and is detached in OnDestroy, so
            // the content does not keep calling a destroyed block.
            RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }

        #region Protected methods

        protected override void OnDestroy()
        {
            // The null check keeps OnDestroy from throwing when the runtime content is missing;
            // base cleanup runs either way.
            if (RuntimeContent != null)
            {
                RuntimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
            }
            base.OnDestroy();
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            // pass local block/port properties/input values to UI-/ activeX-controls control only once when they are in the
            // block after the creation (because some of these values were not already on this block during the OnLoaded routines.)
            // afters tha OnPortCreated and OnPropertyCreated is only fired when new ports and properties are created

            base.OnPropertyCreated(property);
            // Only the VisibleIn property matters here: its value is copied straight to
            // IsVisibleOut so the output reflects the configured visibility as soon as the
            // property exists.
            if (property.Descriptor.Identifier == ApSliderBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                // A hard cast, so a VisibleIn property whose value type is not bool would throw
                // here rather than be skipped.
                var visibleProperty = (RuntimeBlockProperty<bool>)property;
                RuntimeDataPort visibleOutPort = GetPort<bool, bool>(ApSliderBlock.IsVisibleOut);
                if (visibleOutPort != null)
                {
                    // The output gets the property value even when no content object exists yet;
                    // the control itself is updated later in OnContentObjectChanged.
                    visibleOutPort.SetValueFromOwner(this, visibleProperty.Value);
                }
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            // pass local block/port properties/input values to UI-/ activeX-controls control only once when they are in the
            // block after the creation (because some of these values were not already on this block during the OnLoaded routines.)
            // afters tha OnPortCreated and OnPropertyCreated is only fired when new ports and properties are created

            base.OnPortCreated(port);

            // When VisibleIn appears as a port, its current value seeds IsVisibleOut, matching the
            // property path in OnPropertyCreated.
            if (port.PortDescriptor == ApSliderBlock.VisibleIn.PortDescriptor)
            {
                // A VisibleIn port that is not a data port is ignored.
                var visibleInPort = port as RuntimeDataPort; ;
                if (visibleInPort != null)
                {
                    var visibleOutPort = GetPort<bool, bool>(ApSliderBlock.IsVisibleOut);
                    if (visibleOutPort != null)
                    {
                        visibleOutPort.SetValueFromOwner(this, visibleInPort.CurrentValue);
                    }
                }
            }

            else if (port.PortDescriptor == ApSliderBlock.Input)
            {
                // When the Input port appears, its current value is copied to Output so downstream
                // blocks see it without waiting for a run.
                var inPort = port as RuntimeDataPort;
                if (inPort != null)
                {
                    // Output is written only when it exists and is typed double or Int64; any
                    // other data type is left untouched.
                    var outPort = GetPort(ApSliderBlock.Output) as RuntimeDataPort;
                    if (outPort != null)
                    {
                        var val = Convert.ToDouble(inPort.CurrentValue, CultureInfo.InvariantCulture);
                        if (outPort.DataType == DoubleDataType.Instance)
                        {
                            outPort.SetValueFromOwner(this, val);
                        }
                        else if (outPort.DataType == Int64DataType.Instance)
                        {
                            // Convert.ToInt64 rounds to nearest with ties to even, so 2.5 becomes
                            // 2 and 3.5 becomes 4; values outside the Int64 range throw
                            // OverflowException.
                            var intVal = Convert.ToInt64(val);
                            outPort.SetValueFromOwner(this, intVal);
                        }
                    }
                }
            }
        }

        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            // pass local block/port properties/input values to UI-/ activeX-controls control only once when they are in the
            // block after the creation (because some of these values were not already on this block during the OnLoaded routines.)
            // afters tha OnPortCreated and OnPropertyCreated is only fired when new ports and properties are created

            base.OnPortConnected(connection);
            // Copied once into a local so the later checks and calls all use the same content
            // object.
            var rcb = RuntimeContentObject;
            if (rcb != null)
            {
                // A new connection into VisibleIn reapplies visibility to the control, using the
                // property first and the port as fallback (see GetCurrentVisible).
                if (connection.InPort.PortDescriptor == ApSliderBlock.VisibleIn.PortDescriptor)
                {
                    // Visibility defaults to true when neither the property nor the port exists.
                    bool currentVisibleValue = GetCurrentVisible();
                    rcb.SetVisible(currentVisibleValue);
                }
                else if (connection.InPort.PortDescriptor == ApSliderBlock.Input)
                {
                    // The port is looked up again by descriptor rather than taken from the
                    // connection, so the block's own Input port supplies the value.
                    var inport = GetPort(ApSliderBlock.Input) as RuntimeDataPort;
                    if (inport != null)
                    {
                        // set the value only once at the beginning
                        var val = Convert.ToDouble(inport.CurrentValue, CultureInfo.InvariantCulture);
                        // Moves the fader to the input's current value; Output is not written
                        // here, because that happens through the content property event handler.
                        rcb.UpdateFaderPropertyValue(val);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every property change, unlike OnPropertyCreated, and only the VisibleIn property
        /// is acted on.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            var rcb = RuntimeContentObject;
            if (rcb != null)
            {
                if (property.Descriptor.Identifier == ApSliderBlock.VisibleIn.PropertyDescriptor.Identifier)
                {
                    // A soft cast, so a VisibleIn property that is not bool-valued is ignored
                    // instead of throwing.
                    RuntimeBlockProperty<bool> p = property as RuntimeBlockProperty<bool>;
                    if (p != null)
                    {
                        rcb.SetVisible(p.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the slider control is attached or replaced. It brings the new control in line
        /// with the block's ports and properties, and sends the current outputs.
        /// </summary>
        protected override void OnContentObjectChanged(ApSliderImpl oldObject, ApSliderImpl newObject)
        {
            // pass local block/port properties/input values to UI-/ activeX-controls control only once when they are in the 
            // block after the creation (because some of these values were not already on this block during the OnLoaded routines.)
            // afters tha OnPortCreated and OnPropertyCreated is only fired when new ports and properties are created

            base.OnContentObjectChanged(oldObject, newObject);
            // A detached control (newObject null) needs nothing pushed; the old object gets no
            // cleanup here beyond the base call.
            if (newObject != null)
            {
                #region visible

                // A VisibleIn port that is not bool-typed yields null here and skips the whole
                // connection-based visibility step.
                var visibleInPort = GetPort(ApSliderBlock.VisibleIn.PortDescriptor) as RuntimeDataPort<bool>;
                if (visibleInPort != null)
                {
                    // Stays true unless at least one connection comes from a bool data port.
                    var allPortsAreNotConnected = true;
                    // Every bool source is applied in turn, so with several connections the last
                    // one decides the control's visibility.
                    for (var i = 0; i < visibleInPort.Connections.Count; i++)
                    {
                        var connection = visibleInPort.Connections[i];
                        var con = connection.OutPort as RuntimeDataPort<bool>;
                        if (con != null)
                        {
                            newObject.SetVisible(con.CurrentValue);
                            allPortsAreNotConnected = false;
                        }
                    }

                    // With no bool source feeding VisibleIn, the control's own visibility is
                    // reported on IsVisibleOut instead.
                    if (allPortsAreNotConnected)
                    {
                        var portVisibleOut = GetPort<bool, bool>(ApSliderBlock.IsVisibleOut);
                        if (portVisibleOut != null)
                        {
                            // Uses the state the control already holds, so IsVisibleOut matches
                            // what is shown before any workflow value arrives.
                            portVisibleOut.SetValueFromOwner(this, newObject.Data.IsVisible);
                        }
                    }
                }

                // The VisibleIn property is applied after the connection values, so when it exists
                // it overrides whatever the connected ports set.
                var visibleProperty = GetProperty(ApSliderBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;

                if (visibleProperty != null)
                {
                    newObject.SetVisible(visibleProperty.Value);
                }

                #endregion

                #region Faderwert

                // The Input section mirrors the visibility one: a connected source sets the fader,
                // and otherwise the fader's value is sent to Output.
                var inPort = GetPort(ApSliderBlock.Input) as RuntimeDataPort;
                if (inPort != null)
                {
                    // Cleared by the first connection whose source is a data port of any type,
                    // even if its type is neither double nor Int64.
                    var allPortsAreNotConnected = true;
                    // The loop stops at the first data-port source, so only one connection ever
                    // sets the fader.
                    for (var i = 0; i < inPort.Connections.Count; i++)
                    {

                        var connection = inPort.Connections[i];
                        var con = connection.OutPort as RuntimeDataPort;
                        if (con != null)
                        {
                            // The source's data type picks the typed port view; a long value is
                            // passed to SetPropertyValue in place of a double.
                            if (con.DataType == DoubleDataType.Instance)
                            {
                                var inConnection = con as RuntimeDataPort<double>;
                                {
                                    newObject.SetPropertyValue(ApSlider.PropertyFaderValue, inConnection.CurrentValue);
                                }
                            }
                            else if (con.DataType == Int64DataType.Instance)
                            {
                                var inConnection = con as RuntimeDataPort<long>;
                                {
                                    newObject.SetPropertyValue(ApSlider.PropertyFaderValue, inConnection.CurrentValue);
                                }
                            }
                            allPortsAreNotConnected = false;
                            break;
                        }
                    }

                    // Only an unconnected Input leads to writing Output here; a connected Input
                    // leaves Output to the run and event paths.
                    if (allPortsAreNotConnected)
                    {
                        var outPort = GetPort(ApSliderBlock.Output) as RuntimeDataPort;
                        if (outPort != null)
                        {
                            // Stays 0.0 on the reset path, so after a model update both the fader
                            // and Output become 0.
                            var val = 0.0;
                            // Before the first OnModelUpdateEnded, the fader's stored value is
                            // kept and sent. After it, the fader is reset, so a swapped control
                            // starts from 0.
                            if (_doPreventFirstOutValueInitializing)
                            {
                                // reset value
                                newObject.SetPropertyValue(ApSlider.PropertyFaderValue, 0.0);
                            }
                            else
                            {
                                val = newObject.GetPropertyValue(ApSlider.PropertyFaderValue);
                            }

                            // Output receives the value in its own type: a fader value of 7.6 goes
                            // out as 7.6 on a double port and as 8 on an Int64 port.
                            if (outPort.DataType == DoubleDataType.Instance)
                            {
                                outPort.SetValueFromOwner(this, val);
                            }
                            else if (outPort.DataType == Int64DataType.Instance)
                            {
                                var intVal = Convert.ToInt64(val);
                                outPort.SetValueFromOwner(this, intVal);
                            }
                        }
                    }
                }

                // An Input block property, when one exists, is applied to the new control after
                // the connection handling and so has the last word on the fader.
                var propInValue = GetProperty(ApSliderBlock.Input.Identifier);
                // inPort is needed to know which type the property value holds.
                if (propInValue != null && inPort != null)
                {
                    if (inPort.DataType == DoubleDataType.Instance)
                    {
                        // These casts unbox, so the stored value must be exactly a double when the
                        // port is double, and exactly a long when it is Int64.
                        newObject.UpdateFaderPropertyValue((double)propInValue.Value);
                    }
                    else if (inPort.DataType == Int64DataType.Instance)
                    {
                        newObject.UpdateFaderPropertyValue((long)propInValue.Value);
                    }
                }
                #endregion
            }

        }

        /// <summary>
        /// Runs once after the connections have loaded and sets the outputs to fixed defaults,
        /// whatever the control currently shows.
        /// </summary>
        protected override void OnInitialized()
        {
            // Set ouputs only once after this blocks was initialized (after the connection load procedure!)
            // at the beginning of this wf view
            base.OnInitialized();

            // output is invisible/off by default after wf start
            var isVisibleOut = GetPort<bool, bool>(ApSliderBlock.IsVisibleOut);
            // A missing IsVisibleOut port is skipped through the null-conditional call.
            isVisibleOut?.SetValueFromOwner(this, false);

            // value of fader output is 0 by default after wf start
            var output = GetPort(ApSliderBlock.Output.Identifier) as RuntimeDataPort;
            // Only double and Int64 outputs are reset; a port of any other type keeps its value.
            if (output != null)
            {
                if (output.DataType == DoubleDataType.Instance)
                {
                    var outportDouble = output as RuntimeDataPort<double>;
                    outportDouble?.SetValueFromOwner(this, 0.0);
                }
                else if (output.DataType == Int64DataType.Instance)
                {
                    var outportInt = output as RuntimeDataPort<long>;
                    outportInt?.SetValueFromOwner(this, 0L);
                }
            }
        }

        /// <summary>
        /// Marks that a model update has completed, which changes how OnContentObjectChanged treats
        /// the fader value afterwards.
        /// </summary>
        protected override void OnModelUpdateEnded()
        {
            base.OnModelUpdateEnded();
            _doPreventFirstOutValueInitializing = true;
        }

        /// <summary>
        /// Called by the scheduler and dispatched on which port initiated the run. It returns true
        /// when there is no content object or the initiator matches no branch. It returns false
        /// when the Input port is missing; otherwise the result of GetValue is returned.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            var retVal = true;
            // Only the VisibleIn branch fills this list; every other path reports that the block
            // waits on nothing.
            waitingForBlocks = null;
            var rcb = RuntimeContentObject;
            if (rcb != null)
            {
                #region input Porthandling
                if (initiatorDescriptor == ApSliderBlock.Input)
                {
                    var inValue = GetPort(ApSliderBlock.Input) as RuntimeDataPort;

                    // A missing Input port ends the run with false before any value is read.
                    if (inValue == null)
                    {
                        return false;
                    }

                    // The pending-block list from GetValue is discarded here, so the Input branch
                    // never reports blocks to wait on.
                    retVal = inValue.GetValue(inValue, out var value, out _);
                    // A null value leaves the fader and Output untouched, but the run still
                    // reports GetValue's result.
                    if (value != null)
                    {
                        // Read before the update so the earlier external value can be compared
                        // with the new one.
                        var oldValue = rcb.Data.ExternalValue;
                        var currentValue = Convert.ToDouble(value);
                        // The flag brackets the fader update so the property changed handler can
                        // apply the OutPortFollowsOnlyUserInteraction rule to this change.
                        _valueChangeFromOwnInput = true;
                        rcb.UpdateFaderPropertyValue(currentValue);
                        // Reset right away, so later UI changes are treated as user interaction
                        // again.
                        _valueChangeFromOwnInput = false;

                        // breaks the infinite loop for cyclic wf cabling
                        var valueChange = Math.Abs(oldValue - currentValue) < 0.00000000001;

                        // Output is written directly here only when
                        // OutPortFollowsOnlyUserInteraction is off, ReactOnlyOnInValueChanges is
                        // off, and the difference test above holds.
                        var onlyUserInteractionVerbindungen = GetPropertyValue(ApSliderBlock.OutPortFollowsOnlyUserInteraction);
                        // The property is read through the ApColorPickerWheelBlock descriptor, as
                        // written.
                        var reactOnlyOnInValueChanges = GetPropertyValue(ApColorPickerWheelBlock.ReactOnlyOnInValueChanges);

                        // output value has to be changed when it is enabled by property and user has not changed the value by means of the ui
                        // and the input value changed from the ui to output 
                        if (onlyUserInteractionVerbindungen == false && !reactOnlyOnInValueChanges && valueChange)
                        {
                            var outValue = GetPort(ApSliderBlock.Output.Identifier) as RuntimeDataPort;
                            if (outValue != null)
                            {
                                if (outValue.DataType == DoubleDataType.Instance)
                                {
                                    var outportDouble = outValue as RuntimeDataPort<double>;
                                    outportDouble?.SetValueFromOwner(this, currentValue);
                                }
                                else if (outValue.DataType == Int64DataType.Instance)
                                {
                                    // Same rounding as elsewhere: an input of 4.5 goes out as 4 on
                                    // an Int64 output.
                                    var outportInt = Convert.ToInt64(currentValue);
                                    var outportInt64 = outValue as RuntimeDataPort<long>;
                                    outportInt64?.SetValueFromOwner(this, outportInt);
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Visible
                else if (initiatorDescriptor == ApSliderBlock.VisibleIn.PortDescriptor)
                {
                    // The port is cast to bool, unlike the Input branch, and there is no null
                    // check before GetValue.
                    var inValue = GetPort(ApSliderBlock.VisibleIn.PortDescriptor) as RuntimeDataPort<bool>;

                    // GetValue may list blocks that still have to run; the list is returned to the
                    // scheduler through waitingForBlocks.
                    retVal = inValue.GetValue(inValue, out var value, out waitingForBlocks);
                    if (retVal)
                    {
                        // Visibility is applied only once the value is complete, so the control
                        // never shows a value that still depends on pending blocks.
                        if (waitingForBlocks == null)
                        {
                            rcb.SetVisible(value);
                        }
                    }

                    // it is not necessary to send a changed out value via port to subsequent block, because a sensor blick will return the same value to this block (infinity loop)
                }

                else if (initiatorDescriptor == ApSliderBlock.IsVisibleOut)
                {
                    // only renew after newly scheduling
                    if (_isRescheduling)
                    {
                        // Resends the control's actual visibility rather than the last VisibleIn
                        // value, so downstream blocks see what is shown.
                        var isVisibleOut = GetPort<bool, bool>(ApSliderBlock.IsVisibleOut);
                        isVisibleOut?.SetValueFromOwner(this, rcb.Data.IsVisible);
                    }
                }
                #endregion

                #region Out
                else if (initiatorDescriptor == ApSliderBlock.Output)
                {
                    // Runs initiated by Output only resend the fader value when _isRescheduling is
                    // set; other Output runs do nothing.
                    if (_isRescheduling)
                    {
                        // only newly calculated values
                        var prop = RuntimeContentObject?.GetProperty(ApSlider.PropertyFaderValue);
                        // A missing fader property, or a missing content object, sends 0.0.
                        var currentValue = Convert.ToDouble(prop == null ? 0.0 : prop.Value, CultureInfo.InvariantCulture);

                        var output = GetPort(ApSliderBlock.Output.Identifier) as RuntimeDataPort;
                        if (output != null)
                        {
                            if (output.DataType == DoubleDataType.Instance)
                            {
                                var outportDouble = output as RuntimeDataPort<double>;
                                outportDouble?.SetValueFromOwner(this, currentValue);
                            }
                            else if (output.DataType == Int64DataType.Instance)
                            {
                                // On an Int64 output, a fader at 9.5 is sent as 10 and one at 8.5
                                // as 8, because of ties-to-even rounding.
                                var outportInt = Convert.ToInt64(currentValue);
                                var outportInt64 = output as RuntimeDataPort<long>;
                                outportInt64?.SetValueFromOwner(this, outportInt);
                            }
                        }
                    }
                }

                #endregion

            }

            return retVal;
        }

        /// <summary>
        /// Sends the current fader value to Output again when execution resumes, so downstream
        /// blocks catch up with changes made during the pause. Nothing is sent if the port or the
        /// fader property is missing, and IsVisibleOut is not touched.
        /// </summary>
        internal override void ResumeAfterPause()
        {
            var output = GetPort(ApSliderBlock.Output) as RuntimeDataPort;
            var prop = RuntimeContentObject?.GetProperty(ApSlider.PropertyFaderValue);
            if (output != null && prop != null)
            {
                // Converted with invariant culture, like the other reads of the fader property.
                var currentValue = Convert.ToDouble(prop.Value, CultureInfo.InvariantCulture);
                if (output.DataType == DoubleDataType.Instance)
                {
                    output.SetValueFromOwner(this, currentValue);
                }
                else if (output.DataType == Int64DataType.Instance)
                {
                    var outportInt = Convert.ToInt64(currentValue);
                    output.SetValueFromOwner(this, outportInt);
                }
            }
        }

        #endregion

        #region Local methods

        /// <summary>
        /// Receives every property change in the shared runtime content and turns changes of this
        /// block's slider into port outputs: the fader value goes to Output and visibility goes to
        /// IsVisibleOut.
        /// </summary>
        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> e)
        {
            var contentObject = RuntimeContentObject;
            if (contentObject != null)
            {
                // Changes from other content objects in the same runtime content are ignored, as
                // are all events while no control is attached.
                if (contentObject == e.Value.OwnerObject)
                {
                    // value or visibility has been changed on ui side

                    if (e.Value.Description == ApSlider.PropertyFaderValue)
                    {
                        // True when OutPortFollowsOnlyUserInteraction is off.
                        var outputBehaviourIsValueChanges = !GetPropertyValue(ApSliderBlock.OutPortFollowsOnlyUserInteraction);
                        // Captures whether RuntimeRun is inside its own Input update at this
                        // moment.
                        var isFirePropertyChange = _valueChangeFromOwnInput;
                        // When OutPortFollowsOnlyUserInteraction is off, every fader change is
                        // forwarded. When it is on, a change is forwarded only if it did not come
                        // from this block's own Input.
                        if (isFirePropertyChange == outputBehaviourIsValueChanges || outputBehaviourIsValueChanges)
                        {
                            // For example, with the property on, a UI drag is forwarded but the
                            // echo of an Input value is not; with the property off, both are
                            // forwarded.
                            var output = GetPort(ApSliderBlock.Output) as RuntimeDataPort;
                            if (output != null)
                            {
                                var cuPr = e.Value;
                                // The new value comes from the event argument, not from re-reading
                                // the control.
                                var currentValue = Convert.ToDouble(cuPr.Value, CultureInfo.InvariantCulture);

                                if (output.DataType == DoubleDataType.Instance)
                                {
                                    output.SetValueFromOwner(this, currentValue);
                                }
                                else if (output.DataType == Int64DataType.Instance)
                                {
                                    // Int64 outputs receive the rounded value, and magnitudes
                                    // beyond the Int64 range throw OverflowException from
                                    // Convert.ToInt64.
                                    var outportInt = Convert.ToInt64(currentValue);
                                    output.SetValueFromOwner(this, outportInt);
                                }
                            }
                        }
                    }
                    else if (e.Value.Description == ApRect.PropertyVisible)
                    {
                        // Visibility changes on the control, from the UI or from SetVisible calls
                        // in this block, are reported on IsVisibleOut.
                        var isVisibleOut = GetPort<bool, bool>(ApSliderBlock.IsVisibleOut);
                        if (isVisibleOut != null)
                        {
                            var propVisible = e.Value;
                            // The property's value is passed on without conversion, so the port
                            // receives exactly what the event carries.
                            isVisibleOut.SetValueFromOwner(this, propVisible.Value);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns the visibility to apply: the VisibleIn property wins when it exists, then the
        /// VisibleIn port's current value, and true when neither exists.
        /// </summary>
        private bool GetCurrentVisible()
        {
            var retVal = true;
            // A property that is not bool-valued yields null here and falls through to the port.
            var visibleInProperty = GetProperty(ApSliderBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;

            if (visibleInProperty != null)
            {
                retVal = visibleInProperty.Value;
            }
            else
            {
                // A hard cast, so a VisibleIn port that exists but is not bool-typed would throw
                // instead of falling back to true.
                var visibleInPort = (RuntimeDataPort<bool>)GetPort(ApSliderBlock.VisibleIn.PortDescriptor);
                if (visibleInPort != null)
                {
                    retVal = visibleInPort.CurrentValue;
                }
            }


            return retVal;
        }

        #endregion
    }
}
