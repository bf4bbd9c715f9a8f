/*
 * Links a password text control in a show to the workflow, keeping its visibility and its password
 * results on the block's ports. Visibility can come from the VisibleIn property or port, or from
 * the control itself; each source is copied to the control and to IsVisibleOut. Password packets
 * arrive as "timestamp_hash" text, mostly through the RuntimeContent property-changed handler and
 * also on rescheduling of TextOut. A packet is taken only if its timestamp is newer than the last
 * one; then its hash goes to TextOut, is checked against the SHA-256 of the configured password,
 * and sets IsMatchOut and fires a match or no-match event. Events subscribed in the constructor
 * are removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Torverex.Base.Logging;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Engine;
using Torverex.Content;
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using SympholightCore.ActionPad;
using Torverex.Content.ActionPad.Controls.Data;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System.Text;
using System.Security;
using System.Security.Cryptography;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    internal sealed class ApPasswordTextRuntimeBlock : ContentBasedRuntimeBlock<ApPasswordTextImpl>
    {
        private readonly IShowFileManager _showFileManager;
        private readonly IEngineCoreInternal _engineCore;
        /// <summary>
        /// Timestamp of the last accepted packet, null until the first one, so the first packet
        /// whose timestamp parses is always accepted; nothing resets it afterwards.
        /// </summary>
        private DateTime? _lastTimestamp;
        /// <summary>
        /// Lock shared by the property-changed handler and the TextOut branch of RunInternal, so
        /// reading, comparing and updating _lastTimestamp and writing the outputs happen for one
        /// packet at a time.
        /// </summary>
        private readonly object _access = new object();

        public ApPasswordTextRuntimeBlock(RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized, RuntimeContent runtimeContent, Guid blockId,
            object designTimeBlockIdentifier, IShowFileManager showFileManager, IEngineCoreInternal engineCore,
            string targetId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, ApLabelBlock.Type, runtimeContent, blockId, designTimeBlockIdentifier,
            scheduleMode, scheduleInstance, targetId)
        {
            _showFileManager = showFileManager;
            _engineCore = engineCore;
            _lastTimestamp = null;
            // IsVisibleOut starts as true before any property, port or control is known; the later
            // hooks overwrite it.
            var isVisiblePort = GetPort<bool, bool>(ApPasswordTextBlock.IsVisibleOut);
            if (isVisiblePort != null)
                isVisiblePort.SetValueFromOwner(this, true);
            // These three subscriptions must match the unsubscriptions in OnDestroy, or the block
            // stays referenced after it is destroyed.
            _showFileManager.FinishLoad += HandleEngineStartedOrShowInitialized; 
            _engineCore.Started += HandleEngineStartedOrShowInitialized;
            RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;
        }

        protected override void OnDestroy()
        {
            if (RuntimeContent != null)
            {
                RuntimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
            }
            base.OnDestroy();
            _showFileManager.FinishLoad -= HandleEngineStartedOrShowInitialized; 
            _engineCore.Started -= HandleEngineStartedOrShowInitialized;
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            // Only the VisibleIn property is handled here; its configured value becomes the
            // starting IsVisibleOut.
            if (property.Descriptor.Identifier == ApPasswordTextBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                var boolProperty = (RuntimeBlockProperty<bool>)property;
                var isVisiblePort = GetPort<bool, bool>(ApPasswordTextBlock.IsVisibleOut);
                if (isVisiblePort != null)
                {
                    isVisiblePort.SetValueFromOwner(this, boolProperty.Value);
                }
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            // Descriptors are compared by reference; a VisibleIn port that is not a data port is
            // skipped by the cast.
            if (port.PortDescriptor == ApPasswordTextBlock.VisibleIn.PortDescriptor)
            {
                var visibleInPort = port as RuntimeDataPort;
                if (visibleInPort != null)
                {
                    var isVisiblePort = GetPort<bool, bool>(ApPasswordTextBlock.IsVisibleOut);
                    if (isVisiblePort != null)
                    {
                        isVisiblePort.SetValueFromOwner(this, visibleInPort.CurrentValue);
                    }
                }
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            var isVisiblePort = GetPort<bool, bool>(ApPasswordTextBlock.IsVisibleOut);
            if (isVisiblePort != null)
            {
                // The control's own visible property wins; with no control or no such property the
                // output keeps its current value, true from the constructor unless something
                // changed it.
                var isVisibleProperty = RuntimeContentObject?.GetProperty(ApRect.PropertyVisible);
                isVisiblePort.SetValueFromOwner(this, isVisibleProperty != null ? isVisibleProperty.Value : isVisiblePort.CurrentValue);
            }
        }
        private void HandleEngineStartedOrShowInitialized(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Returns true unless reading VisibleIn fails, and only that branch can set
        /// waitingForBlocks; without a control, initiator or descriptor nothing happens and true is
        /// returned.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            bool result = true;
            var apPasswordT = RuntimeContentObject;
            if (apPasswordT != null && initiator != null && initiatorDescriptor != null)
            {
                if (initiatorDescriptor == ApPasswordTextBlock.TextOut)
                {
                    // The stored password packet is only read again while rescheduling; as
                    // HandlePassword drops any timestamp that is not newer, rereading an already
                    // handled packet gives no new output or event.
                    if (_isRescheduling)
                    {
                        lock (_access)
                        {
                           HandlePassword(apPasswordT.GetPropertyValue<string, string>(ApPasswordText.PropertyPassword));
                        }
                    }
                }
                else if (initiatorDescriptor == ApPasswordTextBlock.Clear)
                {
                    apPasswordT.TriggerClearTextEvent();
                }
                else if (initiatorDescriptor == ApPasswordTextBlock.Get)
                {
                    apPasswordT.TriggerGetTextEvent();
                }
                // IsVisible
                else if (initiatorDescriptor == ApPasswordTextBlock.VisibleIn.PortDescriptor)
                {
                    var visibleInPort = (RuntimeDataPort<bool>)GetPort(ApPasswordTextBlock.VisibleIn.PortDescriptor);
                    bool inVisible;
                    // GetValue may name upstream blocks to wait for; visibility is applied only
                    // when a value came back and nothing is pending.
                    result = visibleInPort.GetValue(visibleInPort, out inVisible, out waitingForBlocks);
                    if (result && (waitingForBlocks == null))
                    {
                        apPasswordT.SetVisible(inVisible);
                    }
                    if (_isRescheduling)
                    {
                        var isVisiblePort = GetPort<bool, bool>(ApPasswordTextBlock.IsVisibleOut);
                        if (isVisiblePort != null)
                        {
                            // IsVisibleOut takes the port's CurrentValue here, not the inVisible
                            // value just read.
                            isVisiblePort.SetValueFromOwner(this, visibleInPort.CurrentValue);
                        }
                    }
                }
                else
                {
                    // Other initiators are treated as data port descriptors; only IsVisibleOut
                    // during rescheduling has an effect, republishing the control's own
                    // visibility.
                    var dataPortDescriptor = (DataPortDescriptor)initiatorDescriptor;
                    if (dataPortDescriptor.Identifier == ApPasswordTextBlock.IsVisibleOut.Identifier && _isRescheduling)
                    {
                        var isVisiblePort = GetPort<bool, bool>(ApPasswordTextBlock.IsVisibleOut);
                        if (isVisiblePort != null)
                        {
                            isVisiblePort.SetValueFromOwner(this, apPasswordT.Data.IsVisible);
                        }
                    }
                }
            }

            return result;
        }

        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);

            var ap = RuntimeContentObject;
            if (ap != null)
            {
                // Wiring a connection into VisibleIn applies visibility again through
                // GetCurrentVisible.
                if (connection.InPort.PortDescriptor == ApPasswordTextBlock.VisibleIn.PortDescriptor)
                {
                    ap.SetVisible(GetCurrentVisible());
                }
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            var ap = RuntimeContentObject;
            if (ap != null)
            {
                if (property.Descriptor.Identifier == ApPasswordTextBlock.VisibleIn.PropertyDescriptor.Identifier)
                {
                    var isVisibleProperty = property as RuntimeBlockProperty<bool>;
                    if (isVisibleProperty != null)
                    {
                        ap.SetVisible(isVisibleProperty.Value);
                    }
                }
            }
        }

        protected override void OnContentObjectChanged(ApPasswordTextImpl oldObject, ApPasswordTextImpl newObject)
        {
            base.OnContentObjectChanged(oldObject, newObject);

            if (newObject != null)
            {
                // With several bool sources wired into VisibleIn, each one calls SetVisible in
                // turn, so the last connection wins; the VisibleIn property below overrides all of
                // them.
                var visibleInPort = (RuntimeDataPort<bool>)GetPort(ApPasswordTextBlock.VisibleIn.PortDescriptor);
                if (visibleInPort != null)
                {
                    var visibleNonAssigned = true;
                    for (int i = 0; i < visibleInPort.Connections.Count; i++)
                    {
                        var connection = visibleInPort.Connections[i];
                        var port = connection.OutPort as RuntimeDataPort<bool>;
                        if (port != null)
                        {
                            newObject.SetVisible(port.CurrentValue);
                            visibleNonAssigned = false;
                        }
                    }

                    // IsVisibleOut is only changed when no bool source is wired, and then follows
                    // the new control's own visibility.
                    if (visibleNonAssigned)
                    {
                        var isVisiblePort = GetPort<bool, bool>(ApPasswordTextBlock.IsVisibleOut);
                        if (isVisiblePort != null)
                        {
                            isVisiblePort.SetValueFromOwner(this, newObject.Data.IsVisible);
                        }
                    }
                }

                var visibleProperty = (RuntimeBlockProperty<bool>)GetProperty(ApPasswordTextBlock.VisibleIn.PropertyDescriptor);
                if (visibleProperty != null)
                {
                    newObject.SetVisible(visibleProperty.Value);
                }
            }
        }
        /// <summary>
        /// The VisibleIn property comes before the port's current value; with neither present the
        /// result is true.
        /// </summary>
        private bool GetCurrentVisible()
        {
            var result = true;

            var controlProperty = GetProperty(ApPasswordTextBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;
            if(controlProperty != null)
            {
                result = controlProperty.Value;
            }
            else
            {
                var visiblePort = (RuntimeDataPort<bool>)GetPort(ApPasswordTextBlock.VisibleIn.PortDescriptor);
                if (visiblePort != null)
                {
                    result = visiblePort.CurrentValue;
                }
            }

            return result;
        }
        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> e)
        { 
            lock (_access)
            {
                var apPasswordText = RuntimeContentObject;
                // Events from any object other than the current control are ignored, so a replaced
                // control cannot drive this block.
                if (apPasswordText != null && ReferenceEquals(apPasswordText, e.Value.OwnerObject))
                {
                    if (ReferenceEquals(e.Value.Description, ApPasswordText.PropertyPassword))
                    {
                        var runtimeProperty = e.Value;
                        // A change of the password property carries the packet as text; a change
                        // of the visible property only updates IsVisibleOut.
                        HandlePassword(runtimeProperty.GetTextValue());
                    }
                    else if (ReferenceEquals(e.Value.Description, ApRect.PropertyVisible))
                    {
                        var isVisiblePort = GetPort<bool, bool>(ApPasswordTextBlock.IsVisibleOut);
                        if (isVisiblePort != null)
                        {
                            var runtimeProperty = e.Value;
                            isVisiblePort.SetValueFromOwner(this, runtimeProperty.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits at the first underscore only, so the hash part may itself contain underscores.
        /// Example: for "T_ab12", where T parses as a date, timestamp is "T" and the hash is
        /// "ab12"; "T_" gives an empty hash.
        /// </summary>
        private void HandlePassword(string passwordPacket)
        {
            // Check for delimiter
            if (string.IsNullOrEmpty(passwordPacket) || !passwordPacket.Contains("_"))
                return;
            var textOut = GetPort<string, string>(ApPasswordTextBlock.TextOut);
            if (textOut != null)
            {
                // parse timestamp out
                var parsed = passwordPacket;
                int cut = parsed.IndexOf('_');              
                if (cut == -1)
                    return;  // Shouldn't happen
                
                string timestamp = parsed.Substring(0, cut);
                // An empty hash is still accepted: it moves _lastTimestamp, writes "" to TextOut
                // and sets IsMatchOut false without firing either event.
                string hashedPassword = (parsed.Length > cut + 1) ? (parsed.Substring(cut + 1)) : "";

                DateTime tempTimestamp;
                // DateTime.TryParse uses the current culture; an unparseable timestamp drops the
                // packet and leaves _lastTimestamp unchanged.
                if (!DateTime.TryParse(timestamp, out tempTimestamp)) 
                    return;

                // A packet is accepted only when its timestamp is later than the last accepted
                // one; older or repeated packets are dropped.
                if (!_lastTimestamp.HasValue || DateTime.Compare(tempTimestamp, _lastTimestamp.Value) > 0)
                {
                    _lastTimestamp = tempTimestamp;
                    // TextOut receives the hash text from the packet, never the configured
                    // password.
                    SetOutPortValue(ApPasswordTextBlock.TextOut, hashedPassword);
                    if (string.IsNullOrEmpty(hashedPassword)) {
                        var isMatchPort = GetPort<bool, bool>(ApPasswordTextBlock.IsMatchOut);
                        if (isMatchPort != null)
                            isMatchPort.SetValueFromOwner(this, false);
                    } else {
                        // A match sets IsMatchOut true and fires MatchTrigger; otherwise
                        // IsMatchOut is false and NotMatchTrigger fires. A missing port is skipped
                        // and the rest still runs.
                        bool isMatch = IsMatch(hashedPassword);
                        var isMatchPort = GetPort<bool, bool>(ApPasswordTextBlock.IsMatchOut);
                        if (isMatchPort != null)
                            isMatchPort.SetValueFromOwner(this, isMatch);
                        if (isMatch) {
                            var inPortMatch = GetPort(ApPasswordTextBlock.MatchTrigger) as RuntimeEventOutPort;
                            if(inPortMatch != null)
                                inPortMatch.FireEvent();
                        } else {
                            var inPortNoMatch = GetPort(ApPasswordTextBlock.NotMatchTrigger) as RuntimeEventOutPort;
                            if(inPortNoMatch != null)
                                inPortNoMatch.FireEvent();
                        }
                    } 
                } 
            }
        }

        /// <summary>
        /// An unset or empty configured password never matches. The comparison is an exact,
        /// case-sensitive string equality, so the incoming hash must be the 64-character lowercase
        /// hex form Sha256HexHashString produces.
        /// </summary>
        private bool IsMatch(string targetPassword)
        {
            var passwordProperty = ((SecureStringRuntimeBlockProperty)(GetProperty<SecureString, SecureString>(ApPasswordTextBlock.PropertySetPassword)));
            if (passwordProperty == null || passwordProperty.Value == null)
                return false;
            
            // The SecureString is turned into an ordinary string for hashing.
            string userPassword = Torverex.Base.Utils.Security.ConvertToUnsecureString(passwordProperty.Value);
            if (string.IsNullOrEmpty(userPassword))
                return false;
                
            return (Sha256HexHashString(userPassword) == targetPassword);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes to a 32-byte SHA-256 digest and formats it as lowercase hex with
        /// no separators. Example: digest bytes 0xAB, 0x01 become "AB-01" from BitConverter, then
        /// "AB01" without dashes, then "ab01".
        /// </summary>
        private static string Sha256HexHashString(string stringIn)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(stringIn));
                string hashOut =  BitConverter.ToString(hash).Replace("-", "").ToLower();

                return hashOut;
            }
        }
    }
}
