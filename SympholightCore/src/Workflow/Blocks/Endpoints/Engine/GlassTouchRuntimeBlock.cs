/*
 * Turns key presses from an EBus glass touch panel into workflow events and drives the panel's
 * LEDs and beeper. The device raises press, release and jog events. The press and release handlers
 * map the key bit to a button slot and drop bounces. They then either flip a toggle state or stamp
 * timestamps and schedule short push, long push start and LED-off times, which the timer override
 * fires later. Per-button state lives in GlassTouchButton entries, with slot 0 the On/Off button,
 * while all LEDs share one 32-entry array whose last entry is the beeper and which is resent whole
 * on every change. Device, target or validity changes detach the handlers from the old endpoint,
 * resend the LED array to the new one and reattach.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Blocks.Endpoints.Model;
using SympholightCore.Workflow.Blocks.Interfaces.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.Endpoints.Engine
{
    /// <summary>
    /// Twelve-button variant: slots 1 to 12 follow the On/Off slot 0 built by the base constructor,
    /// so a slot number equals the button's name.
    /// </summary>
    internal sealed class GlassTouchT12RuntimeBlock : GlassTouchRuntimeBlock
    {
        public GlassTouchT12RuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType blockType, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, interfaceProvider, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            // Add all the buttons.
            for (int i = 1; i <= 12; i++)
            {
                // The loop counter is also the port name suffix, matching the suffix
                // OnPropertyChanged rebuilds from the slot index.
                var buttonName = i.ToString();
                // Both the push and the toggle event ports are fetched here whatever the toggle
                // mode; PortLedState stays null until OnPropertyChanged sets it.
                _buttonsList.Add(new GlassTouchButton
                {
                    PortIsPressed = (RuntimeDataPort<bool>)GetPort(GlassTouchBlock.GetButtonIsPressedIdentifier(buttonName)),

                    PortShortPush = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonShortPushIdentifier(buttonName)),
                    PortLongPushStart = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonLongPushStartIdentifier(buttonName)),
                    PortLongPushStop = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonLongPushStopIdentifier(buttonName)),
                    PortDoublePress = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonDoublePressIdentifier(buttonName)),
                    PortToggleOn = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonToggleOnIdentifier(buttonName)),
                    PortToggleOff = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonToggleOffIdentifier(buttonName)),

                    IsToggleButton = (RuntimeBlockProperty<bool>)GetProperty(GlassTouchBlock.GetIsToggleButtonIdentifier(buttonName)),
                    LedStateRepresentsButtonState = (RuntimeBlockProperty<bool>)GetProperty(GlassTouchBlock.GetLedRepresentsInternalButtonStateIdentifier(buttonName))
                });
            }
        }

        /// <summary>
        /// Adds the key bits 128 to 4096, for which the base returns -1; for example 1024 falls
        /// through the base switch and becomes slot 10, while any other unmatched value keeps -1
        /// and the key handlers drop the event.
        /// </summary>
        protected override int BitToIndex(int bitfield)
        {
            var index = base.BitToIndex(bitfield);
            if (index == -1)
            {
                switch (bitfield)
                {
                    case 128:
                        index = 7;
                        break;
                    case 256:
                        index = 8;
                        break;
                    case 512:
                        index = 9;
                        break;
                    case 1024:
                        index = 10;
                        break;
                    case 2048:
                        index = 11;
                        break;
                    case 4096:
                        index = 12;
                        break;
                }
            }
            return index;
        }
    }

    internal abstract class GlassTouchRuntimeBlock : DeviceBasedRuntimeBlock
    {
        /// <summary>
        /// The slot index is at once the key index from BitToIndex, the LED index in _ledStates and
        /// the suffix for port lookups, so the order of entries matters.
        /// </summary>
        protected readonly List<GlassTouchButton> _buttonsList;

        /// <summary>
        /// 500 ms window for a double press, also used as the wait before a pending short push
        /// fires and before a scheduled LED turns off.
        /// </summary>
        private const long DoublePressDelay = 500000; // Micros

        /// <summary>
        /// One entry per LED by slot index, with entry 31 as the beep flag; the whole array is sent
        /// to the device on each change.
        /// </summary>
        private readonly EBusLedState[] _ledStates;
        /// <summary>
        /// Microsecond time of the last beep request, used by UpdateLedState to hold the beep slot
        /// on for 5 ms.
        /// </summary>
        private long _lastSendTimeForBeep;
        private bool _beepOnChange;
        /// <summary>
        /// Long push delay in microseconds, derived from the property's millisecond value.
        /// </summary>
        private long _longPushThreshold;
        /// <summary>
        /// Null when there is no live device or it is not an EBus endpoint; every send uses ?., so
        /// LED changes are then kept only in _ledStates.
        /// </summary>
        protected IEBusEndpoint _eBusEndpoint;

        protected GlassTouchRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType blockType, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            if (interfaceProvider == null)
            {
                throw new ArgumentNullException("interfaceProvider");
            }

            // Add On/Off button.
            _buttonsList = new List<GlassTouchButton>
            {
                new GlassTouchButton
                {
                    // The On/Off slot is set up as a toggle with no short, long or double press
                    // ports, and its IsToggleButton is a locally built property passed true rather
                    // than one looked up from the block type.
                    PortLedState = GetPort<long, long>(GlassTouchBlock.LedOnOffState),
                    PortIsPressed = GetPort<bool, bool>(GlassTouchBlock.ButtonOnOffIsPressed),

                    PortShortPush = null,
                    PortLongPushStart = null,
                    PortLongPushStop = null,
                    PortDoublePress = null,
                    PortToggleOn = (RuntimeEventOutPort)GetPort(GlassTouchBlock.ButtonOnOffToggleOn),
                    PortToggleOff = (RuntimeEventOutPort)GetPort(GlassTouchBlock.ButtonOnOffToggleOff),

                    IsToggleButton = new BoolRuntimeBlockProperty(this, new BoolBlockPropertyDescriptor("DummyOnOffIsToggleButton", "Dummy On/Off Is ToggleButton", true, WorkflowPropertyAccess.DesignTimeRuntimeReadable), true),
                    LedStateRepresentsButtonState = GetProperty<bool, bool>(GlassTouchBlock.LedOnOffRepresentsInternalButtonState)
                }
            };

            _ledStates = new EBusLedState[32];
            // For example an initial value of 800 becomes 800000 microseconds, and negative values
            // clamp to 0; OnPropertyChanged replaces it later.
            _longPushThreshold = Math.Max(0, GlassTouchBlock.LongPushThreshold.InitialValue * 1000);

            // Setup the block to control the device, set all LEDs to Off, and respond to the device's events.
            _eBusEndpoint = Device?.LiveDevice as IEBusEndpoint;
            // The fresh array goes out before the handlers are subscribed, so the device starts
            // from this block's LED state.
            _eBusEndpoint?.SetLedState(_ledStates);
            ConnectEventHandler(_eBusEndpoint);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // After this, key events from the endpoint no longer reach the block.
            DisconnectEventHandler(_eBusEndpoint);
        }


        /// <summary>
        /// Sets one LED and resends the whole array, deciding beep slot 31 on the way. A request
        /// without beep within 5 ms of the last beep keeps the slot on, so a quick follow-up update
        /// does not cut the beep short: a beep at 1000 µs and an update at 3000 µs give 2000 &lt;
        /// 5000, so the beep stays on, while an update at 7000 µs turns it off. Held-over beeps do
        /// not move the timestamp.
        /// </summary>
        protected void UpdateLedState(int index, EBusLedState value, bool sendBeep)
        {
            var now = HighResolutionCounter.Microseconds;
            if (!sendBeep && now - _lastSendTimeForBeep < 5 * 1000) // 5ms
            {
                sendBeep = true;
            }
            else if (sendBeep)
            {
                _lastSendTimeForBeep = now;
            }

            _ledStates[index] = value;
            _ledStates[31] = (sendBeep ? EBusLedState.On : EBusLedState.Off);

            _eBusEndpoint?.SetLedState(_ledStates);
        }


        #region Overrides of RuntimeBlock

        /// <summary>
        /// The On/Off LED port drives slot 0, BeepOnce raises the beep slot, and any other
        /// initiator is matched by reference against the per-button LED ports; port values are cast
        /// straight to EBusLedState, and the result is always true.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            // Descriptors are compared by reference.
            if (initiatorDescriptor == GlassTouchBlock.LedOnOffState)
            {
                UpdateLedState(0, (EBusLedState) ((RuntimeDataPort<long>) initiator).CurrentValue, false);
            }
            else if (initiatorDescriptor == GlassTouchBlock.BeepOnce)
            {
                // Stamping the time makes any LED update in the next 5 ms keep the beep on.
                _lastSendTimeForBeep = HighResolutionCounter.Microseconds;
                _ledStates[31] = EBusLedState.On;
                _eBusEndpoint?.SetLedState(_ledStates);
            }
            else
            {
                // Starts at 1 because slot 0 is handled above; buttons whose LED mirrors their own
                // state have a null PortLedState, so no port matches them.
                for (var i = 1; i < _buttonsList.Count; i++)
                {
                    var portLedState = _buttonsList[i].PortLedState;
                    if (portLedState != null && initiator == portLedState)
                    {
                        UpdateLedState(i, (EBusLedState) portLedState.CurrentValue, false);
                        break;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Besides the two block-wide settings, finds the slot whose toggle or LED-source property
        /// changed by comparing identifiers, and stops at the first match.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (GlassTouchBlock.BeepOnChange == property.Descriptor)
            {
                var prop = (BoolRuntimeBlockProperty) property;
                _beepOnChange = prop.Value;
            }
            else if (GlassTouchBlock.LongPushThreshold == property.Descriptor)
            {
                // For example 250 becomes 250000 µs; long pushes already scheduled keep their old
                // time.
                var prop = (Int64RuntimeBlockProperty) property;
                // Convert the time to micros, ensuring that it is >= 0.
                _longPushThreshold = Math.Max(0, prop.Value * 1000);
            }
            else
            {
                for (var i = 0; i < _buttonsList.Count; i++)
                {
                    var buttonDescriptors = _buttonsList[i];
                    if (property.Descriptor.Identifier.Equals(buttonDescriptors.IsToggleButton.Identifier))
                    {
                        // The slot index is the button name suffix, the same one the T12
                        // constructor used.
                        var postfix = i.ToString();

                        // Reset the button.
                        buttonDescriptors.PortIsPressed.SetValueFromOwner(this, false);
                        // Clearing pending events stops a short or long push from a press made in
                        // the old mode firing after the switch.
                        buttonDescriptors.ScheduledShortPushEvent = 0;
                        buttonDescriptors.ScheduledLongPushStartEvent = 0;

                        // Only the active mode's ports stay set, so the handlers that call through
                        // ?. skip the other mode's events.
                        if (buttonDescriptors.IsToggleButton.Value)
                        {
                            buttonDescriptors.PortShortPush = null;
                            buttonDescriptors.PortLongPushStart = null;
                            buttonDescriptors.PortLongPushStop = null;
                            buttonDescriptors.PortDoublePress = null;
                            buttonDescriptors.PortToggleOn = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonToggleOnIdentifier(postfix));
                            buttonDescriptors.PortToggleOff = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonToggleOffIdentifier(postfix));
                        }
                        else
                        {
                            buttonDescriptors.PortShortPush = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonShortPushIdentifier(postfix));
                            buttonDescriptors.PortLongPushStart = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonLongPushStartIdentifier(postfix));
                            buttonDescriptors.PortLongPushStop = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonLongPushStopIdentifier(postfix));
                            buttonDescriptors.PortDoublePress = (RuntimeEventOutPort)GetPort(GlassTouchBlock.GetButtonDoublePressIdentifier(postfix));
                            buttonDescriptors.PortToggleOn = null;
                            buttonDescriptors.PortToggleOff = null;

                            // Matches the pressed state that was just reset to false.
                            UpdateLedState(i, EBusLedState.Off, false);
                        }

                        break;
                    }

                    if (property.Descriptor.Identifier.Equals(buttonDescriptors.LedStateRepresentsButtonState.Identifier))
                    {
                        // The LED shows the current pressed state, and dropping the LED port stops
                        // RunInternal from driving it.
                        if (buttonDescriptors.LedStateRepresentsButtonState.Value)
                        {
                            UpdateLedState(i, buttonDescriptors.PortIsPressed.CurrentValue ? EBusLedState.On : EBusLedState.Off, false);
                            buttonDescriptors.PortLedState = null;
                        }
                        else
                        {
                            // Otherwise the LED follows this slot's LED port and shows its current
                            // value at once, or Off when no such port is found.
                            buttonDescriptors.PortLedState = (RuntimeDataPort<long>)GetPort(GlassTouchBlock.GetLedStateIdentifier(i.ToString()));

                            if (buttonDescriptors.PortLedState != null)
                            {
                                UpdateLedState(i, (EBusLedState) buttonDescriptors.PortLedState.CurrentValue, false);
                            }
                            else
                            {
                                UpdateLedState(i, EBusLedState.Off, false);
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the beep slot first means resending the array to the new device does not beep,
        /// while the other LED states carry over.
        /// </summary>
        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            base.OnLiveDeviceChanged(oldDevice, newDevice);

            var oldEBusEndpoint = oldDevice as IEBusEndpoint;
            DisconnectEventHandler(oldEBusEndpoint);

            _eBusEndpoint = newDevice as IEBusEndpoint;
            _ledStates[31] = EBusLedState.Off;
            _eBusEndpoint?.SetLedState(_ledStates);
            ConnectEventHandler(_eBusEndpoint);
        }

        /// <summary>
        /// The endpoint is read again from Device only after the base has handled the new target.
        /// </summary>
        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            // Unscribe from the old EBus device first.
            DisconnectEventHandler(_eBusEndpoint);

            base.OnTargetIdChanged(newTargetId, oldTargetId);

            _eBusEndpoint = Device?.LiveDevice as IEBusEndpoint;
            _ledStates[31] = EBusLedState.Off;
            _eBusEndpoint?.SetLedState(_ledStates);
            ConnectEventHandler(_eBusEndpoint);
        }

        /// <summary>
        /// An invalid target detaches and drops the endpoint, so LED changes only land in
        /// _ledStates until the target is valid again.
        /// </summary>
        protected override void OnIsTargetValidChanged(bool isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);

            if (isTargetValid)
            {
                _eBusEndpoint = Device?.LiveDevice as IEBusEndpoint;
                _ledStates[31] = EBusLedState.Off;
                _eBusEndpoint?.SetLedState(_ledStates);
                ConnectEventHandler(_eBusEndpoint);
            }
            else
            {
                DisconnectEventHandler(_eBusEndpoint);
                _eBusEndpoint = null;
            }
        }

        /// <summary>
        /// Fires what the press handler scheduled; 0 means nothing pending. With a threshold of 800
        /// ms, a press at 1000000 schedules the short push at 1500000 and long push start at
        /// 1800000. A release at 1200000 makes the short push fire on the first tick after 1500000,
        /// while holding to 1800000 fires long push start and cancels the short push.
        /// </summary>
        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);

            for (var i = 0; i < _buttonsList.Count; i++)
            {
                var buttonDescriptors = _buttonsList[i];

                // Equal timestamps, as after a double press reset, match neither branch.
                if (buttonDescriptors.LastPressTimestamp > buttonDescriptors.LastReleaseTimestamp)
                {
                    if (buttonDescriptors.ScheduledLongPushStartEvent > 0 && buttonDescriptors.ScheduledLongPushStartEvent <= eventTimeInMicros)
                    {
                        // The button is long pushed
                        buttonDescriptors.ScheduledShortPushEvent = 0;
                        buttonDescriptors.ScheduledLongPushStartEvent = 0;
                        buttonDescriptors.PortLongPushStart.FireEvent();
                        // Lets the release fire long push stop and turn the LED off.
                        buttonDescriptors.LongPushStarted = true;
                    }
                }
                else if (buttonDescriptors.LastPressTimestamp < buttonDescriptors.LastReleaseTimestamp)
                {
                    if (buttonDescriptors.ScheduledShortPushEvent > 0 && buttonDescriptors.ScheduledShortPushEvent < eventTimeInMicros)
                    {
                        // The button is short pushed
                        buttonDescriptors.ScheduledShortPushEvent = 0;
                        buttonDescriptors.PortShortPush?.FireEvent();
                    }
                }

                // The LED-off waits for the release, so a held button stays lit past its scheduled
                // time.
                if (buttonDescriptors.LastPressTimestamp < buttonDescriptors.LastReleaseTimestamp && buttonDescriptors.ScheduledLedOff > 0 && buttonDescriptors.ScheduledLedOff < eventTimeInMicros)
                {
                    UpdateLedState(i, EBusLedState.Off, false);
                    buttonDescriptors.ScheduledLedOff = 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Subclass hooks, empty here; the key hooks run only after an event passed the enabled,
        /// index and bounce checks, and the jog hook runs whenever the block is enabled.
        /// </summary>
        protected virtual void OnKeyPressed(object sender, EBusEndpointEventArgs e)
        {
        }

        protected virtual void OnKeyReleased(object sender, EBusEndpointEventArgs e)
        {
        }

        protected virtual void OnJogModified(object sender, EBusEndpointEventArgs e)
        {
        }

        /// <summary>
        /// Bit 2^k gives slot k, so 1 is the On/Off slot 0 and 64 is slot 6; values with several
        /// bits or unknown bits give -1.
        /// </summary>
        protected virtual int BitToIndex(int bitfield)
        {
            switch (bitfield)
            {
                case 1: return 0;
                case 2: return 1;
                case 4: return 2;
                case 8: return 3;
                case 16: return 4;
                case 32: return 5;
                case 64: return 6;
                default: return -1;
            }
        }

        private void HandleEBusEndpointKeyPressed(object sender, EBusEndpointEventArgs e)
        {
            var index = BitToIndex((int)e.Data);

            if (!Enabled || index == -1)
            {
                return;
            }

            var currentButton = _buttonsList[index];
            var nowMicros = HighResolutionCounter.Microseconds;

            // Debounce.
            if (nowMicros - currentButton.LastPressTimestamp < 10 * 1000 ||
                currentButton.LastPressTimestamp > currentButton.LastReleaseTimestamp)
            {
                // Drops a press within 10 ms of the last press, or a second press with no release
                // in between; a press at 1005000 after one at 1000000 is 5000 µs apart and is
                // dropped.
                return;
            }

            // When true, the block drives this button's LED itself; otherwise the LED is left to
            // the LED port.
            var externalUpdateLed = currentButton.LedStateRepresentsButtonState.Value;
            if (currentButton.IsToggleButton.Value)
            {
                currentButton.LastPressTimestamp = nowMicros;
                // Toggle buttons keep their state in the pressed port; the release handler only
                // stamps the time for them.
                currentButton.PortIsPressed.SetValueFromOwner(this, !currentButton.PortIsPressed.CurrentValue);

                if (currentButton.PortIsPressed.CurrentValue)
                {
                    // On toggled.
                    if (externalUpdateLed)
                    {
                        UpdateLedState(index, EBusLedState.On, _beepOnChange);
                    }
                    currentButton.PortToggleOn.FireEvent();
                }
                else
                {
                    // Off toggled.
                    if (externalUpdateLed)
                    {
                        UpdateLedState(index, EBusLedState.Off, _beepOnChange);
                    }
                    currentButton.PortToggleOff.FireEvent();
                }
            }
            else
            {
                // Double press is enabled unless the double press port exists and is marked
                // hidden, so a null port also counts as enabled.
                var hiddenLongPush = currentButton.PortDoublePress?.GetAttribute(PortHiddenAttribute.AttributeID) as PortHiddenAttribute;
                var enableDoublePress = hiddenLongPush == null || !hiddenLongPush.Hidden;

                // Presses at 2000000 and 2300000 are 300000 µs apart, under 500000, so the second
                // is a double press; the first press ever compares against 0 and never qualifies.
                var doublePress = enableDoublePress && (nowMicros - currentButton.LastPressTimestamp) < DoublePressDelay;

                currentButton.LastPressTimestamp = nowMicros;
                currentButton.PortIsPressed.SetValueFromOwner(this, true);

                if (!doublePress && externalUpdateLed)
                {
                    UpdateLedState(index, EBusLedState.On, _beepOnChange);
                }

                if (doublePress)
                {
                    // Double push. Both timestamps restart, so the release that follows is still taken
                    // and a third press starts a new press instead of another double push.
                    currentButton.LastPressTimestamp = 0;
                    currentButton.LastReleaseTimestamp = 0;
                    currentButton.ScheduledShortPushEvent = 0;
                    currentButton.ScheduledLongPushStartEvent = 0;
                    currentButton.LongPushStarted = false;
                    currentButton.PortDoublePress?.FireEvent();
                    // When the block drives the LED, it turns off 500 ms after this press, once
                    // the button is released.
                    currentButton.ScheduledLedOff = externalUpdateLed ? nowMicros + DoublePressDelay : 0;
                }
                else
                {
                    // longPushStartHidden and shortPushHidden are true when the port is null or
                    // carries no hidden mark, and false only for a port marked hidden.
                    var hiddenLongPushStart = currentButton.PortLongPushStart?.GetAttribute(PortHiddenAttribute.AttributeID) as PortHiddenAttribute;
                    var longPushStartHidden = hiddenLongPushStart == null || !hiddenLongPushStart.Hidden;

                    var hiddenShortPush = currentButton.PortShortPush?.GetAttribute(PortHiddenAttribute.AttributeID) as PortHiddenAttribute;
                    var shortPushHidden = hiddenShortPush == null || !hiddenShortPush.Hidden;

                    currentButton.LongPushStarted = false;

                    // A short push still pending from an earlier press fires now, so that press is
                    // not lost. With double press hidden, a press at 0, a release at 100000 and a
                    // press at 300000 fire the first short push at the second press.
                    if (shortPushHidden)
                    {
                        // Trigger short push if exists.
                        if (currentButton.ScheduledShortPushEvent != 0)
                        {
                            currentButton.PortShortPush?.FireEvent();
                        }
                    }

                    // Reached only when both the long push start and the double press ports are
                    // marked hidden, so the short push fires on key down without waiting.
                    if (!longPushStartHidden && !enableDoublePress)
                    {
                        // Long pushes and double push represents an ambiguity, as double push must be detected, it enables delay after each keydown when a Long push can be configured.
                        currentButton.ScheduledLedOff = externalUpdateLed ? nowMicros + DoublePressDelay : 0;

                        // Force short push in case neither long push nor double press is used.
                        currentButton.PortShortPush?.FireEvent();
                    }
                    else if (!shortPushHidden && !enableDoublePress)
                    {
                        // Force long push start in case neither short push nor double press is used.
                        currentButton.PortLongPushStart?.FireEvent();
                        // Reached when the short push and double press ports are marked hidden;
                        // the flag lets the release fire long push stop.
                        currentButton.LongPushStarted = true;
                    }
                    else
                    {
                        if (shortPushHidden)
                        {
                            // The short push waits 500 ms so a second press can turn it into a
                            // double press; the timer fires it after the release.
                            currentButton.ScheduledShortPushEvent = nowMicros + DoublePressDelay;
                            currentButton.ScheduledLedOff = externalUpdateLed ? nowMicros + DoublePressDelay : 0;
                        }
                        if (longPushStartHidden)
                        {
                            // Fires from the timer if the button is still held at press time plus
                            // the threshold; a threshold of 0 fires on the next tick while held.
                            currentButton.ScheduledLongPushStartEvent = nowMicros + _longPushThreshold;
                        }
                    }
                }
            }

            OnKeyPressed(sender, e);
        }

        /// <summary>
        /// Uses the same mapping and enabled checks as the press, and ignores releases within 10 ms
        /// of the last one or with no press since.
        /// </summary>
        private void HandleEBusEndpointKeyReleased(object sender, EBusEndpointEventArgs e)
        {
            var index = BitToIndex((int) e.Data);

            if (!Enabled || index == -1)
            {
                return;
            }

            var currentButton = _buttonsList[index];
            var nowMicros = HighResolutionCounter.Microseconds;

            // Debounce.
            if (nowMicros - currentButton.LastReleaseTimestamp < 10 * 1000 ||
                currentButton.LastPressTimestamp < currentButton.LastReleaseTimestamp)
            {
                return;
            }

            // Stamping the release lets the timer fire the pending short push and LED-off.
            currentButton.LastReleaseTimestamp = nowMicros;

            if (!currentButton.IsToggleButton.Value)
            {
                currentButton.PortIsPressed.SetValueFromOwner(this, false);

                // After a long push, the LED goes off and all pending events clear at once instead
                // of waiting for the timer.
                if (currentButton.LongPushStarted)
                {
                    UpdateLedState(index, EBusLedState.Off, false);

                    currentButton.ScheduledShortPushEvent = 0;
                    currentButton.ScheduledLongPushStartEvent = 0;
                    currentButton.ScheduledLedOff = 0;
                    currentButton.LongPushStarted = false;

                    currentButton.PortLongPushStop?.FireEvent();
                }
            }

            OnKeyReleased(sender, e);
        }

        private void HandleEBusEndpointJogModified(object sender, EBusEndpointEventArgs e)
        {
            if (Enabled)
            {
                OnJogModified(sender, e);
            }
        }

        private void ConnectEventHandler(IEBusEndpoint eBusEndpoint)
        {
            // Removing first means calling this twice for the same endpoint does not subscribe the
            // handlers twice, which would handle each key event twice.
            DisconnectEventHandler(eBusEndpoint);

            if (eBusEndpoint != null)
            {
                eBusEndpoint.KeyPressed += HandleEBusEndpointKeyPressed;
                eBusEndpoint.KeyReleased += HandleEBusEndpointKeyReleased;
                eBusEndpoint.JogModified += HandleEBusEndpointJogModified;
            }
        }

        private void DisconnectEventHandler(IEBusEndpoint eBusEndpoint)
        {
            // Removing a handler that is not subscribed has no effect, so this also works on an
            // endpoint that was never connected.
            if (eBusEndpoint != null)
            {
                eBusEndpoint.KeyPressed -= HandleEBusEndpointKeyPressed;
                eBusEndpoint.KeyReleased -= HandleEBusEndpointKeyReleased;
                eBusEndpoint.JogModified -= HandleEBusEndpointJogModified;
            }
        }

        /// <summary>
        /// Per-slot ports, properties and timing state; times are microseconds from
        /// HighResolutionCounter, and a scheduled value of 0 means nothing pending.
        /// </summary>
        protected class GlassTouchButton
        {
            // Ports.
            public RuntimeDataPort<long> PortLedState;
            public RuntimeDataPort<bool> PortIsPressed;

            public RuntimeEventOutPort PortShortPush;
            public RuntimeEventOutPort PortLongPushStart;
            public RuntimeEventOutPort PortLongPushStop;
            public RuntimeEventOutPort PortDoublePress;
            public RuntimeEventOutPort PortToggleOn;
            public RuntimeEventOutPort PortToggleOff;

            // Properties.
            public RuntimeBlockProperty<bool> IsToggleButton;
            public RuntimeBlockProperty<bool> LedStateRepresentsButtonState;

            // Internal use.
            public long LastPressTimestamp;
            public long LastReleaseTimestamp;
            public long ScheduledShortPushEvent;
            public long ScheduledLongPushStartEvent;
            public long ScheduledLedOff;
            /// <summary>
            /// True between a fired long push start and the release that fires long push stop.
            /// </summary>
            public bool LongPushStarted;
        }
    }
}
