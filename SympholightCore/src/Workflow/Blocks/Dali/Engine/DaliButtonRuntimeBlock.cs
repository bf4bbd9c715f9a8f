/*
 * Translates DALI push-button input signals into workflow outputs: a boolean is-pressed port and
 * event ports for short press, long press start and stop, double press, switch on and switch off.
 * Two sources feed it. OSM device signals map one push value to one output. Standard input events
 * are decoded into flags that are applied in a fixed order. Every press helper goes through
 * SetOutIsPressed, which writes the port only on a change and, for standard push-button devices,
 * also fires switch on or off to mirror the new state.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Dali;

using SympholightCore.DaliSL;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    internal sealed class DaliButtonRuntimeBlock : DaliInputRuntimeBlock
    {
        public DaliButtonRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IDevicesManager devicesManager,
            ExternalDaliManager externalDaliManager, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, Model.DaliButtonBlock.Type, devicesManager, externalDaliManager, blockId, designTimeBlockIdentifier,
                scheduleMode, scheduleInstance, targetId)
        {
        }

        /// <summary>
        /// Accepts both the OSM button type and the standard push-button type, so one block serves
        /// both device families.
        /// </summary>
        public override bool IsSystemDeviceType(ISystemDeviceType type) => type == DaliOsmInputTypes.DaliButton || type == DaliStdInputTypes.DaliStdInputPushButton;

        /// <summary>
        /// Does no work and reports completion with nothing to wait for; outputs change only from
        /// the device input handlers below.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            return true;
        }

        protected override void HandleOsmDeviceInputChanged(DaliOsmInputSignalEventArgs e)
        {
            // Push values not listed here leave every output untouched.
            switch (e.PushValue)
            {
                case DaliOsmInputSignalEventArgs.PushValueType.ShortPush:
                    this.SetOutShortPress();
                    break;
                case DaliOsmInputSignalEventArgs.PushValueType.LongPushStart:
                    this.SetOutLongPressStart();
                    break;
                case DaliOsmInputSignalEventArgs.PushValueType.LongPushStop:
                    this.SetOutLongPressStop();
                    break;
                case DaliOsmInputSignalEventArgs.PushValueType.DoublePress:
                    this.SetOutDoublePress();
                    break;
                case DaliOsmInputSignalEventArgs.PushValueType.SwitchOff:
                    this.SetOutSwitchOff();
                    break;
                case DaliOsmInputSignalEventArgs.PushValueType.SwitchOn:
                    this.SetOutSwitchOn();
                    break;
            }
        }

        protected override void HandleStdDeviceInputChanged(DaliStdInputSignalEventArgs e)
        {
            // Only events with instance type 1 are handled; any other event returns without
            // changing an output.
            if (e.InstanceType != 1)
            {
                return;
            }

            // Decodes the event value into nine flags; the numeric suffixes are kept as named.
            DaliGeneric.GetInputPushButtonEventValues(e.EventValue, out var isPressed_8_1, out var buttonPressed_8_2, out var okButtonClick_8_3,
                out var okButtonDoubleClick_8_4, out var okLongOperationStart_8_5, out var okLongOperationRepeat_8_6, out var okLongOperationStop_8_7,
                out var okLongOperationTimer_8_8, out var noButtonClick_8_9);


            // Each flag is checked on its own in this order, so one event with several flags fires
            // several outputs. The last is-pressed flag wins: with buttonPressed and isPressed
            // both set, the port goes true and then ends false.
            if (okButtonClick_8_3)
            {
                this.SetOutShortPress();
            }
            if (okLongOperationStart_8_5)
            {
                this.SetOutLongPressStart();
            }
            if (okLongOperationStop_8_7)
            {
                this.SetOutLongPressStop();
            }
            if (okButtonDoubleClick_8_4)
            {
                this.SetOutDoublePress();
            }
            if (buttonPressed_8_2)
            {
                this.SetOutIsPressed(true);
            }
            if (noButtonClick_8_9)
            {
                this.SetOutIsPressed(true);
            }
            if (okLongOperationTimer_8_8)
            {
                this.SetOutIsPressed(false);
            }
            if (isPressed_8_1)
            {
                this.SetOutIsPressed(false);
            }
        }

        private void SetOutIsPressed(bool isPressed)
        {
            var output = this.GetPort(Model.DaliButtonBlock.IsPressed);
            // Writing only on a change keeps switch events from firing again when the state is
            // already the same.
            if (output.CurrentValue != isPressed)
            {
                output?.SetValueFromOwner(this, isPressed);

                // For standard push buttons, each change of pressed state also fires SwitchOn or
                // SwitchOff. OSM buttons get those events only from explicit push values.
                if (this.Device != null && this.Device.DeviceType == DaliStdInputTypes.DaliStdInputPushButton)
                {
                    if (isPressed)
                    {
                        this.SetOutSwitchOn();
                    }
                    else
                    {
                        this.SetOutSwitchOff();
                    }
                }
            }
        }

        private void SetOutShortPress()
        {
            // Short press pulses the state true and then false around the event. Starting from
            // released, a standard push button therefore yields SwitchOn, then ShortPush, then
            // SwitchOff.
            SetOutIsPressed(true);
            (GetPort(Model.DaliButtonBlock.ShortPush) as RuntimeEventOutPort)?.FireEvent();
            SetOutIsPressed(false);
        }


        private void SetOutLongPressStart()
        {
            // The state stays pressed after the start event until a long-press stop or another
            // input clears it.
            SetOutIsPressed(true);
            (GetPort(Model.DaliButtonBlock.LongPushStart) as RuntimeEventOutPort)?.FireEvent();
        }

        private void SetOutLongPressStop()
        {
            // The state is cleared before the stop event fires, so listeners already see
            // is-pressed as false.
            SetOutIsPressed(false);
            (GetPort(Model.DaliButtonBlock.LongPushStop) as RuntimeEventOutPort)?.FireEvent();
        }


        private void SetOutDoublePress()
        {
            // Uses the same true-then-false pulse as a short press, with DoublePress fired while
            // pressed.
            SetOutIsPressed(true);
            (GetPort(Model.DaliButtonBlock.DoublePress) as RuntimeEventOutPort)?.FireEvent();
            SetOutIsPressed(false);
        }

        private void SetOutSwitchOff()
        {
            (GetPort(Model.DaliButtonBlock.SwitchOff) as RuntimeEventOutPort)?.FireEvent();
        }

        private void SetOutSwitchOn()
        {
            (GetPort(Model.DaliButtonBlock.SwitchOn) as RuntimeEventOutPort)?.FireEvent();
        }
    }
}
