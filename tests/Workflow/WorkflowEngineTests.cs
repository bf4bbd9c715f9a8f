using System;
using System.Linq;
using System.Threading;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Blocks.Mathematics.Engine;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// Runs workflows the way the console joins them: a design-time model mirrored into the
    /// runtime model by the runtime updater, executed by the workflow scheduler.
    /// </summary>
    [Collection("IoC")]
    public sealed class WorkflowEngineTests : IDisposable
    {
        private readonly WorkflowTestHost _host;

        public WorkflowEngineTests()
        {
            var dateTimeProvider = new SympholightCore.DateTimeProvider();
            _host = new WorkflowTestHost(
                (AndDesignTimeBlockFactory.Instance, AndRuntimeBlockFactory.Instance),
                (InverterDesignTimeBlockFactory.Instance, InverterRuntimeBlockFactory.Instance),
                (MathDesignTimeBlockFactory.Instance, MathRuntimeBlockFactory.Instance),
                (CheckConditionDesignTimeBlockFactory.Instance, CheckConditionRuntimeBlockFactory.Instance),
                (ToggleDesignTimeBlockFactory.Instance, ToggleRuntimeBlockFactory.Instance),
                (SingleDelayDesignTimeBlockFactory.Instance, SingleDelayRuntimeBlockFactory.Instance),
                (new TimeTriggerDesignTimeBlockFactory(dateTimeProvider), new TimeTriggerRuntimeBlockFactory(dateTimeProvider)),
                (new AstronomicTriggerDesignTimeBlockFactory(new SympholightCore.AppConfiguration.SympholightConfiguration()), new AstronomicTriggerRuntimeBlockFactory(dateTimeProvider)),
                (PidControllerDesignTimeBlockFactory.Instance, PidControllerRuntimeBlockFactory.Instance));
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        [Fact]
        public void AndResultFlowsIntoInverter()
        {
            var and = _host.Create(AndBlock.Type);
            var not = _host.Create(InverterBlock.Type);
            Assert.NotNull(_host.Runtime.FindBlock(and.Id));

            foreach (var input in and.InterchangeableInputs)
            {
                input.CurrentContentType = InterchangeableInputType.Property;
                ((IDesignTimeBlockProperty<bool>)input.CurrentContent).Value = true;
            }
            and.GetPort(AndBlock.Output).Connect(not.GetPort(InverterBlock.Input));

            WaitFor(() => Equals(_host.RuntimeValue(and, "Result"), true) && Equals(_host.RuntimeValue(not, InverterBlock.Output.Identifier), false));
            Assert.Equal(true, _host.RuntimeValue(and, "Result"));
            Assert.Equal(false, _host.RuntimeValue(not, InverterBlock.Output.Identifier));

            ((IDesignTimeBlockProperty<bool>)and.InterchangeableInputs[0].CurrentContent).Value = false;
            WaitFor(() => Equals(_host.RuntimeValue(not, InverterBlock.Output.Identifier), true));
            Assert.Equal(false, _host.RuntimeValue(and, "Result"));
            Assert.Equal(true, _host.RuntimeValue(not, InverterBlock.Output.Identifier));
        }

        [Fact]
        public void RebuiltWorkflowKeepsOneConnectionPerTargetAndRuns()
        {
            var and = _host.Create(AndBlock.Type);
            var first = _host.Create(InverterBlock.Type);
            var second = _host.Create(InverterBlock.Type);
            foreach (var input in and.InterchangeableInputs)
            {
                input.CurrentContentType = InterchangeableInputType.Property;
                ((IDesignTimeBlockProperty<bool>)input.CurrentContent).Value = true;
            }
            and.GetPort(AndBlock.Output).Connect(first.GetPort(InverterBlock.Input));
            and.GetPort(AndBlock.Output).Connect(second.GetPort(InverterBlock.Input));

            // Ending an update transaction replaces the block's runtime twin; the old one leaves no connection behind.
            and.BeginUpdate();
            and.EndUpdate();
            foreach (var inverter in new[] { first, second })
            {
                var connection = Assert.Single(_host.Runtime.FindBlock(inverter.Id).GetPortById(InverterBlock.Input.Identifier).Connections);
                Assert.Same(_host.Runtime.FindBlock(and.Id), connection.OutPort.Owner);
            }

            // Ending a silent update (as loading does) rebuilds every runtime block, and the workflow still runs.
            _host.Design.BeginSilentUpdate();
            _host.Design.EndSilentUpdate();
            ((IDesignTimeBlockProperty<bool>)and.InterchangeableInputs[0].CurrentContent).Value = false;
            WaitFor(() => Equals(_host.RuntimeValue(second, InverterBlock.Output.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(second, InverterBlock.Output.Identifier));
        }

        [Fact]
        public void MathFormulaResultIsComparedWithAThreshold()
        {
            var math = _host.Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "(x0+x1)/2";
            SetInputProperty(math, "x0", 3.0);
            SetInputProperty(math, "x1", 6.0);

            var compare = _host.Create(CheckConditionBlock.Type);
            compare.GetProperty(CheckConditionBlock.PropertyCompareOperator).Value = CompareOperator.GreaterThan;
            // B sets the data type of both comparands, as the user does in the designer.
            var b = compare.InterchangeableInputs.First(i => i.Identifier == CheckConditionBlock.ComparandB.Identifier);
            ((IDynamicDesignTimeDataPort)b.CurrentContent).CurrentDataType = DoubleDataType.Instance;
            SetInputProperty(compare, CheckConditionBlock.ComparandB.Identifier, 4.0);
            math.GetPort(MathBlock.ResultOutPort).Connect(compare.GetPort(CheckConditionBlock.ComparandA));

            WaitFor(() => Equals(_host.RuntimeValue(math, "Result"), 4.5) && Equals(_host.RuntimeValue(compare, "ConditionMet"), true));
            Assert.Equal(4.5, _host.RuntimeValue(math, "Result"));
            Assert.Equal(true, _host.RuntimeValue(compare, "ConditionMet"));

            SetInputProperty(math, "x1", 1.0);
            WaitFor(() => Equals(_host.RuntimeValue(compare, "ConditionMet"), false));
            Assert.Equal(2.0, _host.RuntimeValue(math, "Result"));
            Assert.Equal(false, _host.RuntimeValue(compare, "ConditionMet"));
        }

        [Fact]
        public void ComparandATakesTheTypeOfBWhenBSwitchesBetweenPortAndProperty()
        {
            var compare = _host.Create(CheckConditionBlock.Type);
            var a = (IDynamicDesignTimeDataPort)compare.GetPort(CheckConditionBlock.ComparandA);
            var b = compare.InterchangeableInputs.First(i => i.Identifier == CheckConditionBlock.ComparandB.Identifier);
            ((IDynamicDesignTimeDataPort)b.CurrentContent).CurrentDataType = Int64DataType.Instance;

            a.CurrentDataType = BoolDataType.Instance;
            b.CurrentContentType = InterchangeableInputType.Property;
            Assert.Equal(Int64DataType.Instance, a.CurrentDataType);

            a.CurrentDataType = BoolDataType.Instance;
            b.CurrentContentType = InterchangeableInputType.Port;
            Assert.Equal(Int64DataType.Instance, a.CurrentDataType);
        }

        [Fact]
        public void LastOfManyQuickChangesReachesTheOutput()
        {
            // Changes arrive while the block is still running for the one before: an event that
            // comes in between the end of a run and the block leaving the ready list must not be
            // lost.
            var math = _host.Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0*2";
            var value = InputProperty<double>(math, "x0");

            // The second change of each pair waits for the run that the first one started.
            for (var round = 1; round <= 60; round++)
            {
                value.Value = round;
                value.Value = round + 0.5;
                WaitFor(() => Equals(_host.RuntimeValue(math, "Result"), 2 * round + 1.0));
                Assert.Equal(2 * round + 1.0, _host.RuntimeValue(math, "Result"));
            }
        }

        [Fact]
        public void ToggleFlipsOnEachTrigger()
        {
            var toggle = _host.Create(ToggleBlock.Type);
            var trigger = (IDesignTimeEventInPort)toggle.GetPort(ToggleBlock.TriggerPort);

            trigger.OnInputEventExecutionRequested();
            WaitFor(() => Equals(_host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));

            trigger.OnInputEventExecutionRequested();
            WaitFor(() => Equals(_host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), false));
            Assert.Equal(false, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));
        }
    
        [Fact]
        public void DelayReleasesAfterItsHoldTimeAndDrivesAToggle()
        {
            var delay = _host.Create(SingleDelayBlock.Type);
            SetInputProperty(delay, SingleDelayBlock.HoldTimeInput.Identifier, 0.3);
            var toggle = _host.Create(ToggleBlock.Type);
            delay.GetPort(SingleDelayBlock.ReleasedPort).Connect(toggle.GetPort(ToggleBlock.TriggerPort));

            var started = DateTime.UtcNow;
            ((IDesignTimeEventInPort)delay.GetPort(SingleDelayBlock.TriggerPort)).OnInputEventExecutionRequested();
            WaitFor(() => Equals(_host.RuntimeValue(delay, SingleDelayBlock.StatePort.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(delay, SingleDelayBlock.StatePort.Identifier));
            Assert.Equal(false, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));

            WaitFor(() => Equals(_host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), true));
            Assert.Equal(false, _host.RuntimeValue(delay, SingleDelayBlock.StatePort.Identifier));
            Assert.Equal(true, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(0.25));
        }
    
        [Fact]
        public void TimeTriggerFiresAtItsStartTime()
        {
            var trigger = _host.Create(TimeTriggerBlock.Type);
            var toggle = _host.Create(ToggleBlock.Type);
            trigger.GetPort(TimeTriggerBlock.Trigger).Connect(toggle.GetPort(ToggleBlock.TriggerPort));
            var start = DateTime.Now.AddSeconds(3);
            trigger.GetProperty(TimeConfigurableBlock.PropertyPeriod).Value = Period.Once;
            trigger.GetProperty(TimeConfigurableBlock.PropertySpecificDate).Value = start.Date;
            trigger.GetProperty(TimeConfigurableBlock.PropertyStartTime).Value = start;
            trigger.GetProperty(TimeConfigurableBlock.PropertyEndTime).Value = start.AddMinutes(1);

            Thread.Sleep(500);
            Assert.Equal(false, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));

            WaitFor(() => Equals(_host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), true), 10);
            Assert.Equal(true, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));
            Assert.True(DateTime.Now >= start.AddMilliseconds(-50));
        }
    
        [Fact]
        public void AstronomicTriggerFiresAtSunrisePlusItsOffset()
        {
            // Berlin; the offset moves today's sunrise to the current minute.
            var dateTimeProvider = new SympholightCore.DateTimeProvider();
            if (DateTime.Now.Second > 56)
            {
                Thread.Sleep(TimeSpan.FromSeconds(60.2 - DateTime.Now.Second - DateTime.Now.Millisecond / 1000.0));
            }
            var now = DateTime.Now;
            var location = new Torverex.Contracts.Internal.Astronomy.Location("Berlin", "GERMANY", 52, 31,
                Torverex.Contracts.Internal.Astronomy.LatitudeSign.North, 13, 24, Torverex.Contracts.Internal.Astronomy.LongitudeSign.East,
                "W. Europe Standard Time", "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", "W. Europe Daylight Time");
            var sunrise = new SunriseCalculator(location, now.Date, 0, dateTimeProvider).Sunrise;
            Assert.InRange(sunrise, 3.5, 8.5);
            var sunriseMinute = (int)Math.Floor(sunrise * 60 + 1e-6);
            var offset = now.Hour * 60 + now.Minute - sunriseMinute;

            var trigger = _host.Create(AstronomicTriggerBlock.Type);
            var toggle = _host.Create(ToggleBlock.Type);
            trigger.GetPort(AstronomicTriggerBlock.Trigger).Connect(toggle.GetPort(ToggleBlock.TriggerPort));
            trigger.GetProperty(AstronomicBlock.PropertyAstronomicEvent).Value = Torverex.Contracts.Internal.Astronomy.AstronomicEvent.Sunrise;
            trigger.GetProperty(AstronomicBlock.PropertyLocationLatitudeDegrees).Value = 52L;
            trigger.GetProperty(AstronomicBlock.PropertyLocationLatitudeMinutes).Value = 31L;
            trigger.GetProperty(AstronomicBlock.PropertyLocationLongitudeDegrees).Value = 13L;
            trigger.GetProperty(AstronomicBlock.PropertyLocationLongitudeMinutes).Value = 24L;
            trigger.GetProperty(AstronomicBlock.PropertyTimeOffset).Value = (long)offset + 1;

            // One minute off: nothing fires (the block checks once a second).
            Thread.Sleep(1500);
            Assert.Equal(false, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));

            trigger.GetProperty(AstronomicBlock.PropertyTimeOffset).Value = offset;
            WaitFor(() => Equals(_host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(toggle, ToggleBlock.StatePort.Identifier));
        }
    
        [Fact]
        public void PidOutputIsTheProportionalCorrectionOfItsInput()
        {
            // Sensor value from a formula block, Kp = 2, no integral or derivative part.
            var sensor = _host.Create(MathBlock.Type);
            sensor.GetProperty(MathBlock.Formula).Value = "x0";
            var pid = _host.Create(PidControllerBlock.Type);
            pid.GetProperty(PidControllerBlock.ExpertMode).Value = true;
            pid.GetProperty(PidControllerBlock.GainProportional).Value = 2.0;
            pid.GetProperty(PidControllerBlock.GainIntegral).Value = 0.0;
            pid.GetProperty(PidControllerBlock.GainDerivative).Value = 0.0;
            SetInputProperty(pid, PidControllerBlock.TargetLightLevel.Identifier, 50.0);
            // The gains reach the runtime block before the sensor is connected.
            WaitFor(() => (_host.Runtime.FindBlock(pid.Id)?.GetPropertyById(PidControllerBlock.GainProportional.Identifier)
                as SympholightCore.Workflow.Engine.RuntimeBlockProperty<double>)?.Value == 2.0
                && (_host.Runtime.FindBlock(pid.Id)?.GetPropertyById(PidControllerBlock.GainDerivative.Identifier)
                as SympholightCore.Workflow.Engine.RuntimeBlockProperty<double>)?.Value == 0.0);
            sensor.GetPort(MathBlock.ResultOutPort).Connect(pid.GetPort(PidControllerBlock.InputPort));
            SetInputProperty(sensor, "x0", 30.0);

            // 2 * (50 - 30)
            WaitFor(() => Equals(_host.RuntimeValue(pid, PidControllerBlock.OutputPort.Identifier), 40.0));
            Assert.Equal(40.0, _host.RuntimeValue(pid, PidControllerBlock.OutputPort.Identifier));

            // 2 * (50 - 45)
            SetInputProperty(sensor, "x0", 45.0);
            WaitFor(() => Equals(_host.RuntimeValue(pid, PidControllerBlock.OutputPort.Identifier), 10.0));
            Assert.Equal(10.0, _host.RuntimeValue(pid, PidControllerBlock.OutputPort.Identifier));

            // 2 * (50 - 80) is limited to the minimum output 0
            SetInputProperty(sensor, "x0", 80.0);
            WaitFor(() => Equals(_host.RuntimeValue(pid, PidControllerBlock.OutputPort.Identifier), 0.0));
            Assert.Equal(0.0, _host.RuntimeValue(pid, PidControllerBlock.OutputPort.Identifier));
        }
    }
}
