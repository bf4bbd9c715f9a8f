/*
 * Keeps a moving average of the values arriving on the input port and writes it to the output port
 * on each triggering event. The calculator holds the window state. UpdateCalculator builds it
 * whenever a port is connected or a calculation property is created or changed. Each rebuild
 * replaces the calculator and drops the values gathered so far. RunInternal relies on one of those
 * hooks having produced a calculator before the first run.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;
    using System.Collections.Generic;

    internal sealed class MovingAverageRuntimeBlock : EventTriggeredRuntimeBlock
    {
        /// <summary>
        /// Holds either a count-based or a time-based calculator and stays null until the mode's
        /// window-size property has a value.
        /// </summary>
        private IMovingAverageCalculator _movingAverageCalculator;

        public MovingAverageRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType type, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = new List<RuntimeBlock>();

            // The current input is added first, so the average read next already includes it.
            _movingAverageCalculator.AddInputValue(this.GetCurrentInPortValue(MovingAverageBlock.PortInputValue));
            var movingAverage = _movingAverageCalculator.GetMovingAverage();

            this.SetOutPortValue(MovingAverageBlock.PortMovingAverage, movingAverage);
            
            return true;
        }

        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);

            UpdateCalculator();
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            // Only these four properties trigger a rebuild; the start-immediately flag is read
            // only during a rebuild started by one of them or by a port connection.
            if (property.Descriptor == MovingAverageBlock.PropertyCalculationMode ||
                property.Descriptor == MovingAverageBlock.PropertyIncludedInputValues ||
                property.Descriptor == MovingAverageBlock.PropertyDefaultValue ||
                property.Descriptor == MovingAverageBlock.PropertyCoveredTimespan)
            {
                UpdateCalculator();
            }
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor == MovingAverageBlock.PropertyCalculationMode ||
                property.Descriptor == MovingAverageBlock.PropertyIncludedInputValues ||
                property.Descriptor == MovingAverageBlock.PropertyDefaultValue ||
                property.Descriptor == MovingAverageBlock.PropertyCoveredTimespan)
            {
                UpdateCalculator();
            }
        }

        /// <summary>
        /// Picks count-based for InputCount and time-based for any other mode. Unless
        /// start-immediately is true (a missing property or false both count as not true), the new
        /// calculator is seeded with the default-value property. When the window-size property has
        /// no value, the existing calculator is kept as is.
        /// </summary>
        private void UpdateCalculator()
        {
            var counting = this.GetPropertyValue(MovingAverageBlock.PropertyCalculationMode);
            var start = this.GetProperty(MovingAverageBlock.PropertyStartProcessingImmediately)?.Value;
            if (start != true)
            {
                var defaultValue = this.GetProperty(MovingAverageBlock.PropertyDefaultValue)?.Value;

                if (counting == AverageCalculationMode.InputCount)
                {
                    var inputValues = this.GetProperty(MovingAverageBlock.PropertyIncludedInputValues)?.Value;
                    if (inputValues.HasValue)
                    {
                        _movingAverageCalculator = new CountBasedMovingAverageCalculator(inputValues.Value, defaultValue);
                    }
                }
                else
                {
                    var timespan = this.GetProperty(MovingAverageBlock.PropertyCoveredTimespan)?.Value;

                    if (timespan.HasValue)
                    {
                        // The covered timespan is converted to int before it reaches the
                        // calculator.
                        _movingAverageCalculator = new TimeBasedMovingAverageCalculator((int)timespan.Value, defaultValue);
                    }
                }
            }
            else
            {
                if (counting == AverageCalculationMode.InputCount)
                {
                    var inputValues = this.GetProperty(MovingAverageBlock.PropertyIncludedInputValues)?.Value;
                    if (inputValues.HasValue)
                    {
                        _movingAverageCalculator = new CountBasedMovingAverageCalculator(inputValues.Value);
                    }
                }
                else
                {
                    var timespan = this.GetProperty(MovingAverageBlock.PropertyCoveredTimespan)?.Value;

                    if (timespan.HasValue)
                    {
                        _movingAverageCalculator = new TimeBasedMovingAverageCalculator((int)timespan.Value);
                    }
                }
            }
        }
    }
}
