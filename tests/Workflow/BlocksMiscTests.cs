using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Blocks.Mathematics.Engine;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// Blocks of the Misc group joined as the console joins them: design-time blocks mirrored
    /// into the runtime model by the runtime updater and run by the workflow scheduler.
    /// </summary>
    /// <remarks>
    /// The engine keeps static state (the container, the block type registry), so the workflow test
    /// classes share one collection and do not run in parallel.
    /// </remarks>
    [Collection("IoC")]
    public sealed class BlocksMiscTests : IDisposable
    {
        private readonly WorkflowScheduler _scheduler = new WorkflowScheduler();
        private readonly RuntimeWorkflowModel _runtime;
        private readonly DesignTimeWorkflowModel _design;
        private readonly WorkflowRuntimeUpdater _updater;
        private readonly Guid _tab;

        public BlocksMiscTests()
        {
            _design = new DesignTimeWorkflowModel();
            _runtime = new RuntimeWorkflowModel(_scheduler, null);
            _updater = new WorkflowRuntimeUpdater(_design, _runtime, true);
            _design.RegisterBlockFactory(StringBuilderDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(StringBuilderRuntimeBlockFactory.Instance);
            _design.RegisterBlockFactory(SwitchCaseDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(SwitchCaseRuntimeBlockFactory.Instance);
            _design.RegisterBlockFactory(MathDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(MathRuntimeBlockFactory.Instance);
            _design.RegisterBlockFactory(ConverterBlockDesignTimeFactory.Instance);
            _runtime.RegisterBlockFactory(ConverterBlockRuntimeFactory.Instance);
            _design.RegisterBlockFactory(new TimeFadeDesignTimeBlockFactory());
            _runtime.RegisterBlockFactory(new TimeFadeRuntimeBlockFactory());
            _design.RegisterBlockFactory(MovingAverageDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(MovingAverageRuntimeBlockFactory.Instance);
            _scheduler.Initialize();
            _tab = _design.CreateTab("Main").TabIdentifier;
        }

        public void Dispose()
        {
            _scheduler.Deinitialize();
            _runtime.Dispose();
            // Also stops the licence checks that the container starts.
            Torverex.Base.IoC.Dispose();
        }

        private IDesignTimeBlock Create(IBlockType type)
        {
            return _design.CreateDesignTimeBlock(type, 0, 0, _tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
        }

        private object RuntimeValue(IDesignTimeBlock block, string portId)
        {
            var port = _runtime.FindBlock(block.Id)?.GetPortById(portId) as RuntimeDataPort;
            return port?.CurrentValue;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void StringBuilderTextIsRoutedToTheMatchingCase()
        {
            var builder = Create(StringBuilderBlock.Type);
            var switchCase = (SwitchCaseDesignTimeBlock)Create(SwitchCaseBlock.Type);
            switchCase.SetNewPortList(new List<Tuple<string, SwitchCaseOutputTypes>>
            {
                Tuple.Create("Room 1", SwitchCaseOutputTypes.BoolOut),
                Tuple.Create("Room 2", SwitchCaseOutputTypes.BoolOut)
            });
            builder.GetPort(StringBuilderBlock.Output).Connect(switchCase.GetPort(SwitchCaseBlock.InputPort));
            var room1 = SwitchCaseBlock.GetResultPortIdentifier("Room 1", SwitchCaseOutputTypes.BoolOut);
            var room2 = SwitchCaseBlock.GetResultPortIdentifier("Room 2", SwitchCaseOutputTypes.BoolOut);
            var defaultPort = SwitchCaseBlock.DefaultBooleanPort.Identifier;

            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Room 1";
            WaitFor(() => Equals(RuntimeValue(switchCase, room1), true) && !Equals(RuntimeValue(switchCase, defaultPort), true));
            Assert.Equal("Room 1", RuntimeValue(builder, StringBuilderBlock.Output.Identifier));
            Assert.Equal(true, RuntimeValue(switchCase, room1));
            Assert.NotEqual(true, RuntimeValue(switchCase, room2));
            Assert.NotEqual(true, RuntimeValue(switchCase, defaultPort));

            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Room 2";
            // One run sets the matching output and clears the others, one port after the other.
            WaitFor(() => Equals(RuntimeValue(switchCase, room2), true) && Equals(RuntimeValue(switchCase, room1), false));
            Assert.Equal(false, RuntimeValue(switchCase, room1));
            Assert.Equal(true, RuntimeValue(switchCase, room2));

            // A text with no case drives the default output.
            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Hall";
            WaitFor(() => Equals(RuntimeValue(switchCase, defaultPort), true) && Equals(RuntimeValue(switchCase, room2), false));
            Assert.Equal(false, RuntimeValue(switchCase, room2));
            Assert.Equal(true, RuntimeValue(switchCase, defaultPort));
        }

        [Fact]
        public void IgnoredCaseDoesNotDriveTheDefault()
        {
            var builder = Create(StringBuilderBlock.Type);
            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Hall";
            var switchCase = (SwitchCaseDesignTimeBlock)Create(SwitchCaseBlock.Type);
            switchCase.IgnoredCasesList = new List<string> { "Hall", "Stairs" };
            builder.GetPort(StringBuilderBlock.Output).Connect(switchCase.GetPort(SwitchCaseBlock.InputPort));

            WaitFor(() => Equals(RuntimeValue(switchCase, SwitchCaseBlock.DefaultBooleanPort.Identifier), false));
            Thread.Sleep(200);
            Assert.Equal(false, RuntimeValue(switchCase, SwitchCaseBlock.DefaultBooleanPort.Identifier));

            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Kitchen";
            WaitFor(() => Equals(RuntimeValue(switchCase, SwitchCaseBlock.DefaultBooleanPort.Identifier), true));
            Assert.Equal(true, RuntimeValue(switchCase, SwitchCaseBlock.DefaultBooleanPort.Identifier));
        }

        [Fact]
        public void StringBuilderInsertsItsInputsIntoTheFormat()
        {
            var math = Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0*2";
            var x0 = math.InterchangeableInputs.First(i => i.Identifier == "x0");
            x0.CurrentContentType = InterchangeableInputType.Property;

            var builder = Create(StringBuilderBlock.Type);
            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Level {0} %";
            var input = builder.Ports.First(p => p.Identifier == StringBuilderBlock.GetInputPortIdentifier(0));
            math.GetPort(MathBlock.ResultOutPort).Connect(input);
            ((IDesignTimeBlockProperty<double>)x0.CurrentContent).Value = 21.0;

            WaitFor(() => Equals(RuntimeValue(builder, StringBuilderBlock.Output.Identifier), "Level 42 %"));
            Assert.Equal("Level 42 %", RuntimeValue(builder, StringBuilderBlock.Output.Identifier));
        }

        [Fact]
        public void ConverterReadsADateInTheConfiguredOrder()
        {
            var builder = Create(StringBuilderBlock.Type);
            var converter = Create(ConverterBlock.Type);
            converter.GetProperty(ConverterBlock.InputPortTypes).Value = StringDataType.Instance.Name;
            converter.GetProperty(ConverterBlock.OutputPortTypes).Value = DateTimeDataType.Instance.Name;
            converter.GetProperty(ConverterBlock.InputDateOrder).Value = ConverterBlock.AvailableDateOrders.MonthDayYear;
            builder.GetPort(StringBuilderBlock.Output).Connect(converter.Ports.First(p => p.Identifier == ConverterBlock.StringPortIn.Identifier));

            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "12/13/2026 18:30";
            WaitFor(() => Equals(RuntimeValue(converter, ConverterBlock.ObjectPortOut.Identifier), new DateTime(2026, 12, 13, 18, 30, 0)));
            Assert.Equal(new DateTime(2026, 12, 13, 18, 30, 0), RuntimeValue(converter, ConverterBlock.ObjectPortOut.Identifier));

            // Text that is no date leaves the output as it was.
            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "13/13/2026";
            Thread.Sleep(200);
            Assert.Equal(new DateTime(2026, 12, 13, 18, 30, 0), RuntimeValue(converter, ConverterBlock.ObjectPortOut.Identifier));
        }

        [Fact]
        public void ConverterRoundsADoubleToAnInteger()
        {
            var math = Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0";
            var x0 = math.InterchangeableInputs.First(i => i.Identifier == "x0");
            x0.CurrentContentType = InterchangeableInputType.Property;
            var value = (IDesignTimeBlockProperty<double>)x0.CurrentContent;
            var converter = Create(ConverterBlock.Type);
            converter.GetProperty(ConverterBlock.InputPortTypes).Value = DoubleDataType.Instance.Name;
            converter.GetProperty(ConverterBlock.OutputPortTypes).Value = Int64DataType.Instance.Name;
            math.GetPort(MathBlock.ResultOutPort).Connect(converter.Ports.First(p => p.Identifier == ConverterBlock.DoublePortIn.Identifier));

            converter.GetProperty(ConverterBlock.MathRoundingRules).Value = RoundingRules.Round;
            value.Value = 2.6;
            WaitFor(() => Equals(RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier), 3L));
            Assert.Equal(3L, RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier));

            converter.GetProperty(ConverterBlock.MathRoundingRules).Value = RoundingRules.RoundDown;
            value.Value = 7.9;
            WaitFor(() => Equals(RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier), 7L));
            Assert.Equal(7L, RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier));
        }

        [Fact]
        public void FadeUpReachesTheUpperTargetAfterTheFadeTime()
        {
            var fade = Create(TimeFadeBlock.Type);
            var fadeTime = fade.InterchangeableInputs.First(i => i.Identifier == TimeFadeBlock.FadeTimeInterchangeableInput.PropertyDescriptor.Identifier);
            fadeTime.CurrentContentType = InterchangeableInputType.Property;
            ((IDesignTimeBlockProperty<double>)fadeTime.CurrentContent).Value = 0.5;
            WaitFor(() => Equals(RuntimeValue(fade, TimeFadeBlock.ResultValuePort.Identifier), 0.0));

            var started = DateTime.UtcNow;
            ((IDesignTimeEventInPort)fade.GetPort(TimeFadeBlock.FadeUpEventPort)).OnInputEventExecutionRequested();
            WaitFor(() => Equals(RuntimeValue(fade, TimeFadeBlock.IsFadingUpPort.Identifier), true));
            Assert.Equal(true, RuntimeValue(fade, TimeFadeBlock.IsFadingUpPort.Identifier));

            WaitFor(() => Equals(RuntimeValue(fade, TimeFadeBlock.ResultValuePort.Identifier), 100.0));
            Assert.Equal(100.0, RuntimeValue(fade, TimeFadeBlock.ResultValuePort.Identifier));
            Assert.Equal(0.0, RuntimeValue(fade, TimeFadeBlock.InvertedResultValuePort.Identifier));
            // A full sweep takes the fade time, not less.
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(0.4));
        }
    }
}
