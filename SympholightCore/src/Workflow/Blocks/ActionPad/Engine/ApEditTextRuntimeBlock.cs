/*
 * Runs an ActionPad edit text control as a workflow block: it forwards Clear and Get requests to
 * the content object, keeps the control's visibility in step with the VisibleIn property or port,
 * and mirrors that visibility on the IsVisibleOut port. Text arrives from content property change
 * events, or on a TextOut run during a reschedule, as a percent-escaped string made of a
 * timestamp, an underscore and the text. HandleText parses the timestamp and publishes the text on
 * TextOut only when it is newer than the last one accepted. The _access lock serializes both
 * paths, so one caller at a time reads and writes _lastTimestamp. Events subscribed in the
 * constructor are removed in OnDestroy.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Scripting.Compatibility;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApEditTextRuntimeBlock : ContentBasedRuntimeBlock<ApEditTextImpl>
    {
        private readonly IShowFileManager _showFileManager;
        private readonly IEngineCoreInternal _engineCore;

        /// <summary>
        /// Lock shared by the TextOut branch of RunInternal and
        /// HandleRuntimeContentPropertyChanged, so the two paths into HandleText never compare and
        /// update _lastTimestamp at the same time.
        /// </summary>
        private readonly object _access = new object();
        /// <summary>
        /// Timestamp of the last text published on TextOut; while it is null, the first entry with
        /// a parseable timestamp is accepted.
        /// </summary>
        private DateTime? _lastTimestamp;

        public ApEditTextRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, RuntimeContent runtimeContent, Guid blockId, object designTimeBlockIdentifier, IShowFileManager showFileManager, IEngineCoreInternal engineCore, string targetId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            :base(owner, notifyInitialized, ApEditTextBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _showFileManager = showFileManager;
            _engineCore = engineCore;
            RuntimeDataPort<bool> isVisibleOutPort = GetPort<bool, bool>(ApEditTextBlock.IsVisibleOut);
            _lastTimestamp = null;
            // GetPort can return null here, so the default of true is only written when the out
            // port exists; a property, port or content object supplies the real visibility later.
            if (isVisibleOutPort != null)
            {
                isVisibleOutPort.SetValueFromOwner(this, true);
            }

            // Register show events, so we know when a show or engine has (re-)started.
            _showFileManager.FinishLoad += HandleEngineStartedOrShowInitialized;
            _engineCore.Started += HandleEngineStartedOrShowInitialized;

            // The handler ignores events whose owner is not this block's own content object.
            RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }

        protected override void OnDestroy()
        {
            // Content changes are unsubscribed first, and only when RuntimeContent is set; the
            // show and engine handlers are removed after the base class tears down.
            if (RuntimeContent != null)
            {
                RuntimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
            }
            base.OnDestroy();
            // Deregister events.
            _showFileManager.FinishLoad -= HandleEngineStartedOrShowInitialized;
            _engineCore.Started -= HandleEngineStartedOrShowInitialized;
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);
            // When the VisibleIn property is created, its value is copied straight to IsVisibleOut
            // so the output reflects the designed visibility from the start.
            if (property.Descriptor.Identifier == ApEditTextBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                RuntimeBlockProperty<bool> isVisibleInProperty = (RuntimeBlockProperty<bool>)property;
                RuntimeDataPort isVisibleOutPort = GetPort<bool, bool>(ApEditTextBlock.IsVisibleOut);
                if (isVisibleOutPort != null)
                {
                    isVisibleOutPort.SetValueFromOwner(this, isVisibleInProperty.Value);
                }
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);
            // A VisibleIn port that is a data port passes its current value to IsVisibleOut; any
            // other kind of port is ignored.
            if (port.PortDescriptor == ApEditTextBlock.VisibleIn.PortDescriptor)
            {
                RuntimeDataPort isVisibleInPort = port as RuntimeDataPort;
                if (isVisibleInPort != null)
                {
                    RuntimeDataPort isVisibleOutPort = GetPort<bool, bool>(ApEditTextBlock.IsVisibleOut);
                    if (isVisibleOutPort != null)
                    {
                        isVisibleOutPort.SetValueFromOwner(this, isVisibleInPort.CurrentValue);
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            RuntimeDataPort isVisibleOutPort = GetPort<bool, bool>(ApEditTextBlock.IsVisibleOut);
            // The content object may still be null here; then the out port keeps its current
            // value, for example the true written in the constructor.
            RuntimeProperty isVisibleInProperty = RuntimeContentObject?.GetProperty<bool, bool>(ApRect.PropertyVisible);
            if (isVisibleOutPort != null)
            {
                isVisibleOutPort.SetValueFromOwner(this, isVisibleInProperty != null ? isVisibleInProperty.Value : isVisibleOutPort.CurrentValue);
            }
        }

        private void HandleEngineStartedOrShowInitialized(object sender, EventArgs e)
        {
            
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            // The out parameter must be assigned on every path; only the VisibleIn branch can
            // replace it with blocks still to be waited for.
            waitingForBlocks = null;
            // Stays true unless reading the VisibleIn port fails; nothing is done at all when the
            // content object, the initiator or the descriptor is null.
            bool result = true;
            var contentObj = RuntimeContentObject;
            if (contentObj != null && initiator != null && initiatorDescriptor != null)
            {
                // The branch is chosen by reference identity of the descriptor that triggered the
                // run.
                if (initiatorDescriptor == ApEditTextBlock.TextOut)
                {

                    // Text is re-read from the content object only during a reschedule, under the
                    // same lock as the event path, so a text the event already published is
                    // dropped in HandleText because its timestamp is not newer.
                    if (_isRescheduling)
                    {
                        lock (_access)
                        {
                            string rawText = contentObj.GetPropertyValue<string, string>(ApEditText.PropertyText);
                            // Reverses percent escaping, for example turning %20 into a space; a
                            // null text stays null and HandleText ignores it.
                            string unescapedText = rawText != null ? Uri.UnescapeDataString(rawText) : null;
                            HandleText(unescapedText);
                        }
                    }
                }
                else if (initiatorDescriptor == ApEditTextBlock.Clear)
                {
                    contentObj.SetClear();
                }
                else if (initiatorDescriptor == ApEditTextBlock.Get)
                {
                    contentObj.TriggerGetTextEvent();
                }
                else if (initiatorDescriptor == ApEditTextBlock.VisibleIn.PortDescriptor)
                {
                    RuntimeDataPort<bool> isVisibleInPort = (RuntimeDataPort<bool>)GetPort(ApEditTextBlock.VisibleIn.PortDescriptor);
                    // GetValue can report blocks that must run first; visibility is applied only
                    // when the read succeeded and nothing is pending, and otherwise the caller
                    // receives waitingForBlocks.
                    result = isVisibleInPort.GetValue(isVisibleInPort, out bool isVisible, out waitingForBlocks);
                    if (result && waitingForBlocks == null)
                    {
                        contentObj.SetVisible(isVisible);
                        
                    }
                    // During a reschedule, IsVisibleOut mirrors the in port's current value even
                    // when the read above is still waiting.
                    if (_isRescheduling)
                    {
                        RuntimeDataPort<bool> isVisibleOutPort = GetPort<bool, bool>(ApEditTextBlock.IsVisibleOut);
                        if (isVisibleOutPort != null)
                        {
                            isVisibleOutPort.SetValueFromOwner(this, isVisibleInPort.CurrentValue);
                        }
                    }
                }
                else
                {
                    // Any other descriptor is cast to DataPortDescriptor and compared by
                    // identifier. Only IsVisibleOut is handled, by copying the content object's
                    // own IsVisible during a reschedule.
                    DataPortDescriptor portDesciptor = (DataPortDescriptor)initiatorDescriptor;
                    if (portDesciptor.Identifier == ApEditTextBlock.IsVisibleOut.Identifier)
                    {
                        if (_isRescheduling)
                        {
                            RuntimeDataPort<bool> isVisibleOutPort = GetPort<bool, bool>(ApEditTextBlock.IsVisibleOut);
                            if (isVisibleOutPort != null)
                            {
                                isVisibleOutPort.SetValueFromOwner(this, contentObj.Data.IsVisible);
                            }
                        }
                    }
                }
            }

            return result;
        }

        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);
            ApEditTextImpl contentObj = RuntimeContentObject;
            if (contentObj != null)
            {
                // Wiring something to VisibleIn applies visibility at once through
                // GetCurrentVisible, where a VisibleIn property takes precedence over the port.
                if (connection.InPort.PortDescriptor == ApEditTextBlock.VisibleIn.PortDescriptor)
                {
                    contentObj.SetVisible(GetCurrentVisible());
                }
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            ApEditTextImpl contentObj = RuntimeContentObject;
            if (contentObj != null)
            {
                // Edits to the VisibleIn property go to the content object immediately; other
                // properties are left to the base class.
                if (property.Descriptor.Identifier == ApEditTextBlock.VisibleIn.PropertyDescriptor.Identifier)
                {
                    if (property is RuntimeBlockProperty<bool> isVisibleProperty)
                    {
                        contentObj.SetVisible(isVisibleProperty.Value);
                    }
                }
            }
        }

        protected override void OnContentObjectChanged(ApEditTextImpl oldObject, ApEditTextImpl newObject)
        {
            base.OnContentObjectChanged(oldObject, newObject);
            // A new content object is brought in line with the block: connected inputs first, then
            // the VisibleIn property, so the property value wins when both exist.
            if (newObject != null)
            {
                RuntimeDataPort<bool> isVisiblePort = (RuntimeDataPort<bool>)GetPort(ApEditTextBlock.VisibleIn.PortDescriptor);
                if (isVisiblePort != null)
                {
                    bool hasConnections = true;
                    // Each connected bool out port sets the visibility in turn, so with several
                    // wires the last one wins; hasConnections turns false once any such port is
                    // found.
                    for (int i = 0; i < isVisiblePort.Connections.Count; ++i)
                    {
                        RuntimeConnection connection = isVisiblePort.Connections[i];
                        RuntimeDataPort<bool> outPort = connection.OutPort as RuntimeDataPort<bool>;
                        if (outPort != null)
                        {
                            newObject.SetVisible(outPort.CurrentValue);
                            hasConnections = false;
                        }
                    }
                    // When no bool source is wired in, IsVisibleOut reports the new object's own
                    // IsVisible instead.
                    if (hasConnections)
                    {
                        RuntimeDataPort isVisibleOutPort = GetPort<bool, bool>(ApEditTextBlock.IsVisibleOut);
                        if (isVisibleOutPort != null)
                        {
                            isVisibleOutPort.SetValueFromOwner(this, newObject.Data.IsVisible);
                        }
                    }
                }

                // Applied last, so it overrides any value set from a connection above.
                RuntimeBlockProperty<bool> isVisibleProperty = (RuntimeBlockProperty<bool>)GetProperty(ApEditTextBlock.VisibleIn.PropertyDescriptor);
                if (isVisibleProperty != null)
                {
                    newObject.SetVisible(isVisibleProperty.Value);
                }
            }
        }

        /// <summary>
        /// Returns the VisibleIn property value when that property exists, otherwise the VisibleIn
        /// port's current value, and true when neither exists.
        /// </summary>
        private bool GetCurrentVisible()
        {
            bool isVisible = true;
            if (GetProperty(ApEditTextBlock.VisibleIn.PropertyDescriptor) is RuntimeBlockProperty<bool> isVisibleInProperty)
            {
                isVisible = isVisibleInProperty.Value;
            }
            else
            {
                RuntimeDataPort<bool> isVisibleInPort = (RuntimeDataPort<bool>)GetPort(ApEditTextBlock.VisibleIn.PortDescriptor);
                if (isVisibleInPort != null)
                {
                    isVisible = isVisibleInPort.CurrentValue;
                }
            }
            return isVisible;
        }

        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> e)
        {
            // The lock is held for the whole handler, so text and visibility updates from content
            // events do not interleave with the TextOut branch of RunInternal.
            lock (_access)
            {
                ApEditTextImpl content = this.RuntimeContentObject;
                if (content != null)
                {
                    // Events for other content objects are ignored; a null e or e.Value also fails
                    // this check, because the content object here is not null.
                    if (content == e?.Value?.OwnerObject)
                    {
                        if (e.Value.Description == ApEditText.PropertyText)
                        {
                            var property = e.Value;
                            // A null text value is skipped; otherwise its string form is unescaped
                            // before it goes to HandleText.
                            if (property.Value != null)
                            {
                                string unescapedText = Uri.UnescapeDataString(property.Value.ToString());
                                HandleText(unescapedText);
                            }
                               
                        }
                        else if (e.Value.Description == ApRect.PropertyVisible)
                        {
                            // A change of the visible property is mirrored to IsVisibleOut without
                            // touching the content object.
                            RuntimeDataPort<bool> isVisibleOutPort = GetPort<bool, bool>(ApEditTextBlock.IsVisibleOut);
                            if (isVisibleOutPort != null)
                            {
                                var property = e.Value;
                                isVisibleOutPort.SetValueFromOwner(this, property.Value);
                            }
                        }
                    }
                }
            }
        }

        private void HandleText(string text)
        {
            // Null or empty text is ignored, and so is text with no underscore, because it carries
            // no timestamp.
            if (string.IsNullOrEmpty(text) || !text.Contains("_"))
            {
                return; 
            }

            // Nothing is parsed or recorded when the block has no TextOut port.
            var outPort = GetPort<string, string>(ApEditTextBlock.TextOut);

            if (outPort != null)
            {
                string temp = text;
                int pos = temp.IndexOf('_');
                if (pos != -1)
                {
                    // The string is split at the first underscore only: T_hello_world gives
                    // timestamp T and text hello_world, and T_ gives an empty text.
                    string timestamp = temp.Substring(0, pos);
                    string cleanText = temp.Length > pos + 1 ? temp.Substring(pos + 1) : "";

                    // DateTime.TryParse uses the current culture; an entry whose timestamp does
                    // not parse is dropped, and _lastTimestamp stays unchanged.
                    if (DateTime.TryParse(timestamp, out DateTime parsedDate))
                    {
                        // An entry is accepted only when its timestamp is later than the last
                        // accepted one; older or repeated entries are dropped.
                        if (!_lastTimestamp.HasValue || DateTime.Compare(parsedDate, _lastTimestamp.Value) > 0)
                        {
                            _lastTimestamp = parsedDate; 
                            // Only the part after the underscore is published on TextOut.
                            SetOutPortValue(ApEditTextBlock.TextOut, cleanText);
                        }
                    }
                }
            }
        }
    }
}
