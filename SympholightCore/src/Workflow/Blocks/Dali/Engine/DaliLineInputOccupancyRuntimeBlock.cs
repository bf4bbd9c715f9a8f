/*
 * Runtime block for DALI occupancy-sensor inputs. The base class passes only occupancy-sensor
 * instances and stores the event value. This override decodes that value into movement, occupancy
 * and sensor-kind flags, writes them to boolean ports and fires the matching event ports.
 */
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Diagnostics.CodeAnalysis;
using static SympholightCore.Workflow.Blocks.Dali.Model.DaliLineInputOccupancyBlock;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
    internal class DaliLineInputOccupancyRuntimeBlock : DaliLineInputGenericRuntimeBlock
    {
        public DaliLineInputOccupancyRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId, ExternalDaliManager externalDaliManager)
            :           base(owner, notifyInitialized, DaliLineInputOccupancyBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId, externalDaliManager)
        {
        }

        /// <summary>
        /// Decodes _lastEventValue rather than eventArgs; the base class stores that field just
        /// before calling here. Each call writes all seven boolean ports first and then fires the
        /// events.
        /// </summary>
        public override void OnDaliStdInputSignal(DaliStdInputSignalEventArgs eventArgs, bool doNewValueEvent)
        {
            bool valueMovement;
            bool valueVacant;
            bool valueStillVacant;
            bool valueOccupied;
            bool valueStillOccupied;
            bool valuePresence;
            bool valueMovementSensor;
            DaliGeneric.GetInputOccupancyEventValues(
                            _lastEventValue,
                            out valueMovement,
                            out valueVacant,
                            out valueStillVacant,
                            out valueOccupied,
                            out valueStillOccupied,
                            out valuePresence,
                            out valueMovementSensor);

            SetOutPortValue(MovementOut, valueMovement);
            SetOutPortValue(VacantOut, valueVacant);
            SetOutPortValue(StillVacantOut, valueStillVacant);
            SetOutPortValue(OccupiedOut, valueOccupied);
            SetOutPortValue(StillOccupiedOut, valueStillOccupied);
            SetOutPortValue(PresenceSensorOut, valuePresence);
            SetOutPortValue(MovementSensorOut, valueMovementSensor);

            // Exactly one of the movement and no-movement events fires on each call.
            if (valueMovement)
            {
                (GetPort(MovementEventOut) as RuntimeEventOutPort)?.FireEvent();
            }
            else
            {
                (GetPort(NoMovementEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            if (valueOccupied)
            {
                (GetPort(OccupiedEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            if (valueVacant)
            {
                (GetPort(VacantEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            // The repeat event fires for the still-occupied and still-vacant states, in addition
            // to any event fired above.
            if (valueStillOccupied || valueStillVacant)
            {
                (GetPort(RepeatEventOut) as RuntimeEventOutPort)?.FireEvent();
            }

            // The base class passes true, so the new-value event fires for every event that passes
            // the filters, after the state-specific events.
            if (doNewValueEvent)
            {
                _newValueEventPort?.FireEvent();
            }
        }
    }
}
