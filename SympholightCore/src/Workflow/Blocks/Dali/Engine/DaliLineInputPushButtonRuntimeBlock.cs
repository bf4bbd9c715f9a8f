/*
 * Runtime block for DALI push-button inputs. The base class passes only push-button instances and
 * stores the event value. This override decodes that value into pressed and released states plus
 * press-pattern and button-state flags.
 */
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Diagnostics.CodeAnalysis;
using static SympholightCore.Workflow.Blocks.Dali.Model.DaliLineInputPushButtonBlock;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
    internal class DaliLineInputPushButtonRuntimeBlock : DaliLineInputGenericRuntimeBlock
    {
        public DaliLineInputPushButtonRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId, ExternalDaliManager externalDaliManager)
            :           base(owner, notifyInitialized, DaliLineInputPushButtonBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId, externalDaliManager)
        {
        }

        /// <summary>
        /// Uses _lastEventValue, which the base class sets before the call. Only pressed and
        /// released become data ports; each of the other seven flags fires its own event port.
        /// </summary>
        public override void OnDaliStdInputSignal(DaliStdInputSignalEventArgs eventArgs, bool doNewValueEvent)
        {
            bool valueReleased;
            bool valuePressed;
            bool valueShortPress;
            bool valueDoublePress;
            bool valueLongPressStart;
            bool valueLongPressRepeat;
            bool valueLongPressStop;
            bool valueFree;
            bool valueStuck;
            DaliGeneric.GetInputPushButtonEventValues(
                            _lastEventValue,
                            out valueReleased,
                            out valuePressed,
                            out valueShortPress,
                            out valueDoublePress,
                            out valueLongPressStart,
                            out valueLongPressRepeat,
                            out valueLongPressStop,
                            out valueFree,
                            out valueStuck);

            SetOutPortValue(ButtonPressedOut, valuePressed);
            SetOutPortValue(ButtonReleasedOut, valueReleased);

            // If the decoder sets several flags, several events fire on one call, in the order
            // they appear below.
            if (valueShortPress)
            {
                (GetPort(ShortPressEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            if (valueDoublePress)
            {
                (GetPort(DoublePressEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            if (valueLongPressStart)
            {
                (GetPort(LongPressStartEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            if (valueLongPressRepeat)
            {
                (GetPort(LongPressRepeatEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            if (valueLongPressStop)
            {
                (GetPort(LongPressStopEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            if (valueFree)
            {
                (GetPort(ButtonFreeEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            if (valueStuck)
            {
                (GetPort(ButtonStuckEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            // This is true for every filtered event, so the new-value event follows the press
            // events each time.
            if (doNewValueEvent)
            {
                _newValueEventPort?.FireEvent();
            }
        }
    }
}
