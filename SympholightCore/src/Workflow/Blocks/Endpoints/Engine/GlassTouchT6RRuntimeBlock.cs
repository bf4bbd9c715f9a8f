/*
 * Runtime logic for a glass touch panel with a jog wheel and an extra play/pause button, built on
 * GlassTouchRuntimeBlock. The constructor fills the shared _buttonsList with the numbered buttons
 * and then appends the play/pause button. OnPropertyChanged rewires that button's event ports when
 * its toggle setting changes. OnJogModified decodes each new jog word into a position, a relative
 * step and a clamped absolute increment, and fires a push event on each press. An optional offset
 * port can reseed the absolute increment; OnPortCreated and OnPortRemoved keep its ValueChanged
 * subscription in step with the port.
 */
using System;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Interfaces;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Endpoints.Engine
{
    internal sealed class GlassTouchT6RRuntimeBlock : GlassTouchRuntimeBlock
    {
        private readonly RuntimeDataPort<double> _portJogPosition;
        private readonly RuntimeDataPort<double> _portJogIncrementAbsolute;
        private readonly RuntimeDataPort<double> _portJogIncrementRelative;
        private readonly RuntimeEventOutPort _portJogPush;

        private readonly RuntimeBlockProperty<double> _absIncrementMinValue;
        private readonly RuntimeBlockProperty<double> _absIncrementMaxValue;

        /// <summary>
        /// Null until the offset port exists. OnPortCreated assigns it and subscribes to
        /// ValueChanged, and OnPortRemoved unsubscribes and clears it.
        /// </summary>
        private RuntimeDataPort<double> _portJogIncrementAbsoluteStartValue;

        /// <summary>
        /// The last raw jog word that was processed. It starts at 0, so a first word of 0 counts as
        /// unchanged and is skipped.
        /// </summary>
        private uint _lastReceivedJogData;
        /// <summary>
        /// The running absolute increment. LimitJogIncrement keeps it within the min and max
        /// properties and publishes it on _portJogIncrementAbsolute.
        /// </summary>
        private double _jogIncrement;
        /// <summary>
        /// NaN until the first pressed sample arrives. OnJogModified tests for NaN to recognise
        /// that first press and seed the increment.
        /// </summary>
        private double _lastJogPosition;
        /// <summary>
        /// Holds the press flag of the previous processed word, so the push event fires only on the
        /// change from released to pressed.
        /// </summary>
        private bool _lastJogIsPressed;

        public GlassTouchT6RRuntimeBlock(RuntimeWorkflowModel owner
                                       , INotifyInitialized notifyInitialized
                                    , IBlockType blockType
                                    , IDevicesManager devicesManager
                                    , FunctionalInterfaceProvider interfaceProvider
                                    , Guid blockId
                                    , object designTimeBlockIdentifier
                                    , WorkflowScheduleModes scheduleMode
                                    , Guid scheduleInstance
                                    , Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, interfaceProvider, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            _lastJogIsPressed = false;
            _lastReceivedJogData = 0;
            _jogIncrement = double.NaN;
            _lastJogPosition = double.NaN;

            // Ports and properties are fetched once here, and the jog handlers rely on these
            // fields being set.
            _portJogPosition = GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.PortJogPosition);
            _portJogIncrementAbsolute = GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.PortJogIncrementAbsolute);
            _portJogIncrementRelative = GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.PortJogIncrementRelative);
            _portJogPush = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.PortJogPush);

            _absIncrementMinValue = GetProperty(Blocks.Endpoints.Model.GlassTouchT6RBlock.PropertyJogIncrementMinValue);
            _absIncrementMaxValue = GetProperty(Blocks.Endpoints.Model.GlassTouchT6RBlock.PropertyJogIncrementMaxValue);

            // fill button list
            for (var i = 1; i <= Blocks.Endpoints.Model.Constants.GlassTouchT6NumberOfButtons; i++)
            {
                // The numbered buttons are added first, from the text "1" up to the constant, so
                // the play/pause entry appended after the loop always follows them. Its LED
                // setting is a property created here rather than fetched with GetProperty.
                var number = i.ToString();

                _buttonsList.Add(
                    new GlassTouchButton
                        {
                            PortIsPressed = (RuntimeDataPort<bool>)GetPort(Model.GlassTouchBlock.GetButtonIsPressedIdentifier(number)),
                            PortShortPush = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonShortPushIdentifier(number)),
                            PortLongPushStart = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonLongPushStartIdentifier(number)),
                            PortLongPushStop = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonLongPushStopIdentifier(number)),
                            PortDoublePress = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonDoublePressIdentifier(number)),
                            PortToggleOn = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonToggleOnIdentifier(number)),
                            PortToggleOff = (RuntimeEventOutPort)GetPort(Model.GlassTouchBlock.GetButtonToggleOffIdentifier(number)),
                            IsToggleButton = (RuntimeBlockProperty<bool>)GetProperty(Model.GlassTouchBlock.GetIsToggleButtonIdentifier(number)),
                            LedStateRepresentsButtonState = (RuntimeBlockProperty<bool>)GetProperty(Model.GlassTouchBlock.GetLedRepresentsInternalButtonStateIdentifier(number))
                        });
            }

            // special buttons:
            // play/pause button (T6R)
            _buttonsList.Add(
                new GlassTouchButton
                    {
                        PortIsPressed = GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseIsPressed),
                        PortShortPush = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseShortPush),
                        PortLongPushStart = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseLongPushStart),
                        PortLongPushStop = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseLongPushStop),
                        PortDoublePress = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseDoublePress),
                        PortToggleOn = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseToggleOn),
                        PortToggleOff = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseToggleOff),
                        IsToggleButton = GetProperty(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseIsToggleButton),
                        LedStateRepresentsButtonState = new BoolRuntimeBlockProperty(this, new BoolBlockPropertyDescriptor("DummyPlayPauseLedStateButton","Dummy Play/Pause Led State Button", true, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "", null), true)
                    });
        }

        /// <summary>
        /// Only the play/pause toggle property is handled here, and the base handler is not called
        /// for it. Every other property goes to base.OnPropertyChanged.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            if (Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseIsToggleButton == property.Descriptor)
            {
                // Index 7 is the same index BitToIndex returns for bitfield 8192. The identifier
                // check below confirms that this entry holds the play/pause toggle property before
                // any ports are rewired.
                var button = _buttonsList[7];
                if (property.Descriptor.Identifier.Equals(button.IsToggleButton.Identifier))
                {
                    // Resets the pressed output to false every time the mode changes.
                    button.PortIsPressed.SetValueFromOwner(this, false);

                    // In toggle mode only the two toggle ports are assigned and the four push
                    // ports are nulled. The else branch does the reverse, so the button is wired
                    // with one mode's ports at a time.
                    if (button.IsToggleButton.Value)
                    {
                        button.PortShortPush = null;
                        button.PortLongPushStart = null;
                        button.PortLongPushStop = null;
                        button.PortDoublePress = null;

                        button.PortToggleOn = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseToggleOn);
                        button.PortToggleOff = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseToggleOff);
                    }
                    else
                    {
                        button.PortShortPush = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseShortPush);
                        button.PortLongPushStart = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseLongPushStart);
                        button.PortLongPushStop = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseLongPushStop);
                        button.PortDoublePress = (RuntimeEventOutPort)GetPort(Blocks.Endpoints.Model.GlassTouchT6RBlock.ButtonPlayPauseDoublePress);

                        button.PortToggleOn = null;
                        button.PortToggleOff = null;
                    }
                }
            }
            else
            {
                base.OnPropertyChanged(property);
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            if (port.PortDescriptor == Blocks.Endpoints.Model.GlassTouchT6RBlock.PortJogIncrementAbsoluteOffset)
            {
                // Unsubscribes any earlier offset port first, so the handler is never attached
                // twice.
                if (_portJogIncrementAbsoluteStartValue != null)
                {
                    _portJogIncrementAbsoluteStartValue.ValueChanged -= PortJogIncrementAbsoluteStartValueOnValueChanged;
                    _portJogIncrementAbsoluteStartValue = null;
                }
                
                _portJogIncrementAbsoluteStartValue = (RuntimeDataPort<double>) port;
                _portJogIncrementAbsoluteStartValue.ValueChanged += PortJogIncrementAbsoluteStartValueOnValueChanged;
            }
        }

        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);

            // Detaches only when the removed port is the offset port and a subscription exists.
            if (port.PortDescriptor == Blocks.Endpoints.Model.GlassTouchT6RBlock.PortJogIncrementAbsoluteOffset &&
                _portJogIncrementAbsoluteStartValue != null)
            {
                _portJogIncrementAbsoluteStartValue.ValueChanged -= PortJogIncrementAbsoluteStartValueOnValueChanged;
                _portJogIncrementAbsoluteStartValue = null;
            }
        }

        // the received data has changed
        protected override void OnJogModified(object sender, EBusEndpointEventArgs e)
        {
            base.OnJogModified(sender, e);

            // A word identical to the previous one is ignored, so position, increments and the
            // push event change only when new data differs.
            if (e.Data != _lastReceivedJogData)
            {
                _lastReceivedJogData = e.Data;

                // The low 7 bits give a value from 0 to 127, which is scaled to a position from 0
                // to 100. For example, 64 gives 64 / 127 * 100 ≈ 50.4.
                double jogPosition = (e.Data & 127u) / 127.0 * 100.0;
                _portJogPosition.SetValueFromOwner(this, jogPosition);

                // jog pressed?
                if ((e.Data & 128u) != 0)
                {
                    // Bit value 128 of the word is the press flag. firePushEvent is true only when
                    // the previous processed word was not pressed.
                    bool firePushEvent = !_lastJogIsPressed;
                    _lastJogIsPressed = true;

                    // _lastJogPosition is never reset to NaN afterwards, so this seeding happens
                    // once per block instance, and the first step is 0. Later offset changes
                    // arrive through PortJogIncrementAbsoluteStartValueOnValueChanged instead.
                    if(double.IsNaN(_lastJogPosition))
                    {
                        // first press: start from zero or from offset

                        _lastJogPosition = jogPosition;                            
                        _jogIncrement = 0;

                        if(_portJogIncrementAbsoluteStartValue != null)
                        {
                            _portJogIncrementAbsoluteStartValue.GetValue(null, out double value, out var prims);
                            _jogIncrement = value;
                        }
                    }

                    // calc relative increment and add it to absolute incremant value
                    var jogPositionIncrement = jogPosition - _lastJogPosition;
                    // A step larger than 90 in either direction is treated as a wrap across the
                    // 0/100 seam. For example, moving from 95 to 3 gives a raw step of -92, which
                    // becomes -92 + 100 = 8.
                    var positionIncrementLimit = 90.0;

                    // manage overflow of relative jog position
                    if (jogPositionIncrement > positionIncrementLimit)
                    {
                        jogPositionIncrement -= 100.0;
                    }
                    else if (jogPositionIncrement < -positionIncrementLimit)
                    {
                        jogPositionIncrement += 100.0;
                    }

                    // The step is added before clamping, and LimitJogIncrement then publishes the
                    // clamped total.
                    _jogIncrement += jogPositionIncrement;
                    LimitJogIncrement();

                    // The relative port receives the wrapped step unclamped, even when the
                    // absolute value is held at a limit.
                    _portJogIncrementRelative.SetValueFromOwner(this, jogPositionIncrement);

                    // save jogPosition
                    _lastJogPosition = jogPosition;
                    
                    // fire jog push
                    if (firePushEvent)
                    {
                        _portJogPush.FireEvent();
                    }
                }
                else
                {
                    // While the jog is released, positions are not stored, so the next press
                    // measures its step from the last pressed position.
                    _lastJogIsPressed = false;
                }
            }
        }

        /// <summary>
        /// Extends the base mapping in one case only: when the base returns -1 for bitfield 8192,
        /// the result becomes index 7. Every other value keeps the base result, including -1.
        /// </summary>
        protected override int BitToIndex(int bitfield)
        {
            int bitNumber = base.BitToIndex(bitfield);

            if(bitNumber == -1 &&
                bitfield == 8192)
            {
                bitNumber = 7;
            }

            return bitNumber;
        }

        /// <summary>
        /// Replaces the running increment with the offset port's current value each time that value
        /// changes, then clamps and publishes it.
        /// </summary>
        private void PortJogIncrementAbsoluteStartValueOnValueChanged(object sender, ValueChangedEventArgs<object> e)
        {
            if (_portJogIncrementAbsoluteStartValue != null)
            {
                _portJogIncrementAbsoluteStartValue.GetValue(null, out double value, out var prims);
                _jogIncrement = value;
                LimitJogIncrement();
            }
        } 

        /// <summary>
        /// Clamps to the min and max properties. For example, with min 0 and max 100, an increment
        /// of 112 becomes 100. The value is published even when it is unchanged.
        /// </summary>
        private void LimitJogIncrement()
        {
            if (_jogIncrement < _absIncrementMinValue.Value)
            {
                _jogIncrement = _absIncrementMinValue.Value;
            }
            else if (_jogIncrement > _absIncrementMaxValue.Value)
            {
                _jogIncrement = _absIncrementMaxValue.Value;
            }

            _portJogIncrementAbsolute.SetValueFromOwner(this, _jogIncrement);
        }

    }
}
