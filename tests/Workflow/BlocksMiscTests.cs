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
using static Torverex.Tests.Workflow.WorkflowTestHost;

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
        private readonly WorkflowTestHost _host = new WorkflowTestHost(
            (StringBuilderDesignTimeBlockFactory.Instance, StringBuilderRuntimeBlockFactory.Instance),
            (SwitchCaseDesignTimeBlockFactory.Instance, SwitchCaseRuntimeBlockFactory.Instance),
            (MathDesignTimeBlockFactory.Instance, MathRuntimeBlockFactory.Instance),
            (ConverterBlockDesignTimeFactory.Instance, ConverterBlockRuntimeFactory.Instance),
            (new TimeFadeDesignTimeBlockFactory(), new TimeFadeRuntimeBlockFactory()),
            (MovingAverageDesignTimeBlockFactory.Instance, MovingAverageRuntimeBlockFactory.Instance));

        public void Dispose()
        {
            _host.Dispose();
        }

        [Fact]
        public void StringBuilderTextIsRoutedToTheMatchingCase()
        {
            var builder = _host.Create(StringBuilderBlock.Type);
            var switchCase = (SwitchCaseDesignTimeBlock)_host.Create(SwitchCaseBlock.Type);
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
            WaitFor(() => Equals(_host.RuntimeValue(switchCase, room1), true) && !Equals(_host.RuntimeValue(switchCase, defaultPort), true));
            Assert.Equal("Room 1", _host.RuntimeValue(builder, StringBuilderBlock.Output.Identifier));
            Assert.Equal(true, _host.RuntimeValue(switchCase, room1));
            Assert.NotEqual(true, _host.RuntimeValue(switchCase, room2));
            Assert.NotEqual(true, _host.RuntimeValue(switchCase, defaultPort));

            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Room 2";
            // One run sets the matching output and clears the others, one port after the other.
            WaitFor(() => Equals(_host.RuntimeValue(switchCase, room2), true) && Equals(_host.RuntimeValue(switchCase, room1), false));
            Assert.Equal(false, _host.RuntimeValue(switchCase, room1));
            Assert.Equal(true, _host.RuntimeValue(switchCase, room2));

            // A text with no case drives the default output.
            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Hall";
            WaitFor(() => Equals(_host.RuntimeValue(switchCase, defaultPort), true) && Equals(_host.RuntimeValue(switchCase, room2), false));
            Assert.Equal(false, _host.RuntimeValue(switchCase, room2));
            Assert.Equal(true, _host.RuntimeValue(switchCase, defaultPort));
        }

        [Fact]
        public void IgnoredCaseDoesNotDriveTheDefault()
        {
            var builder = _host.Create(StringBuilderBlock.Type);
            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Hall";
            var switchCase = (SwitchCaseDesignTimeBlock)_host.Create(SwitchCaseBlock.Type);
            switchCase.IgnoredCasesList = new List<string> { "Hall", "Stairs" };
            builder.GetPort(StringBuilderBlock.Output).Connect(switchCase.GetPort(SwitchCaseBlock.InputPort));

            WaitFor(() => Equals(_host.RuntimeValue(switchCase, SwitchCaseBlock.DefaultBooleanPort.Identifier), false));
            Thread.Sleep(200);
            Assert.Equal(false, _host.RuntimeValue(switchCase, SwitchCaseBlock.DefaultBooleanPort.Identifier));

            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Kitchen";
            WaitFor(() => Equals(_host.RuntimeValue(switchCase, SwitchCaseBlock.DefaultBooleanPort.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(switchCase, SwitchCaseBlock.DefaultBooleanPort.Identifier));
        }

        [Fact]
        public void StringBuilderInsertsItsInputsIntoTheFormat()
        {
            var math = _host.Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0*2";
            var x0 = InputProperty<double>(math, "x0");

            var builder = _host.Create(StringBuilderBlock.Type);
            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "Level {0} %";
            var input = builder.Ports.First(p => p.Identifier == StringBuilderBlock.GetInputPortIdentifier(0));
            math.GetPort(MathBlock.ResultOutPort).Connect(input);
            x0.Value = 21.0;

            WaitFor(() => Equals(_host.RuntimeValue(builder, StringBuilderBlock.Output.Identifier), "Level 42 %"));
            Assert.Equal("Level 42 %", _host.RuntimeValue(builder, StringBuilderBlock.Output.Identifier));
        }

        [Fact]
        public void ConverterReadsADateInTheConfiguredOrder()
        {
            var builder = _host.Create(StringBuilderBlock.Type);
            var converter = _host.Create(ConverterBlock.Type);
            converter.GetProperty(ConverterBlock.InputPortTypes).Value = StringDataType.Instance.Name;
            converter.GetProperty(ConverterBlock.OutputPortTypes).Value = DateTimeDataType.Instance.Name;
            converter.GetProperty(ConverterBlock.InputDateOrder).Value = ConverterBlock.AvailableDateOrders.MonthDayYear;
            builder.GetPort(StringBuilderBlock.Output).Connect(converter.Ports.First(p => p.Identifier == ConverterBlock.StringPortIn.Identifier));

            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "12/13/2026 18:30";
            WaitFor(() => Equals(_host.RuntimeValue(converter, ConverterBlock.ObjectPortOut.Identifier), new DateTime(2026, 12, 13, 18, 30, 0)));
            Assert.Equal(new DateTime(2026, 12, 13, 18, 30, 0), _host.RuntimeValue(converter, ConverterBlock.ObjectPortOut.Identifier));

            // Text that is no date leaves the output as it was.
            builder.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "13/13/2026";
            Thread.Sleep(200);
            Assert.Equal(new DateTime(2026, 12, 13, 18, 30, 0), _host.RuntimeValue(converter, ConverterBlock.ObjectPortOut.Identifier));
        }

        [Fact]
        public void ConverterRoundsADoubleToAnInteger()
        {
            var math = _host.Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0";
            var value = InputProperty<double>(math, "x0");
            var converter = _host.Create(ConverterBlock.Type);
            converter.GetProperty(ConverterBlock.InputPortTypes).Value = DoubleDataType.Instance.Name;
            converter.GetProperty(ConverterBlock.OutputPortTypes).Value = Int64DataType.Instance.Name;
            math.GetPort(MathBlock.ResultOutPort).Connect(converter.Ports.First(p => p.Identifier == ConverterBlock.DoublePortIn.Identifier));

            converter.GetProperty(ConverterBlock.MathRoundingRules).Value = RoundingRules.Round;
            value.Value = 2.6;
            WaitFor(() => Equals(_host.RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier), 3L));
            Assert.Equal(3L, _host.RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier));

            converter.GetProperty(ConverterBlock.MathRoundingRules).Value = RoundingRules.RoundDown;
            value.Value = 7.9;
            WaitFor(() => Equals(_host.RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier), 7L));
            Assert.Equal(7L, _host.RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier));

            // A double beyond the Int64 range is clamped to its maximum.
            value.Value = 1e19;
            WaitFor(() => Equals(_host.RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier), long.MaxValue));
            Assert.Equal(long.MaxValue, _host.RuntimeValue(converter, ConverterBlock.Int64PortOut.Identifier));
        }

        [Fact]
        public void ConverterTurnsAnIntensityIntoItsValue()
        {
            var math = _host.Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0";
            var value = InputProperty<double>(math, "x0");
            var toIntensity = _host.Create(ConverterBlock.Type);
            toIntensity.GetProperty(ConverterBlock.InputPortTypes).Value = DoubleDataType.Instance.Name;
            toIntensity.GetProperty(ConverterBlock.OutputPortTypes).Value = HdrIntensityDataType.Instance.Name;
            var toDouble = _host.Create(ConverterBlock.Type);
            toDouble.GetProperty(ConverterBlock.InputPortTypes).Value = HdrIntensityDataType.Instance.Name;
            toDouble.GetProperty(ConverterBlock.OutputPortTypes).Value = DoubleDataType.Instance.Name;
            math.GetPort(MathBlock.ResultOutPort).Connect(toIntensity.Ports.First(p => p.Identifier == ConverterBlock.DoublePortIn.Identifier));
            toIntensity.Ports.First(p => p.Identifier == ConverterBlock.ObjectPortOut.Identifier).Connect(toDouble.Ports.First(p => p.Identifier == ConverterBlock.ObjectPortIn.Identifier));

            // The alpha of the intensity is no part of the double.
            value.Value = 0.25;
            WaitFor(() => Equals(_host.RuntimeValue(toDouble, ConverterBlock.DoublePortOut.Identifier), 0.25));
            Assert.Equal(0.25, _host.RuntimeValue(toDouble, ConverterBlock.DoublePortOut.Identifier));

            value.Value = 1.0;
            WaitFor(() => Equals(_host.RuntimeValue(toDouble, ConverterBlock.DoublePortOut.Identifier), 1.0));
            Assert.Equal(1.0, _host.RuntimeValue(toDouble, ConverterBlock.DoublePortOut.Identifier));
        }

        [Fact]
        public void APortListThatChangesNothingKeepsUnsavedChanges()
        {
            var switchCase = (SwitchCaseDesignTimeBlock)_host.Create(SwitchCaseBlock.Type);
            _host.Design.IsDirty = true;

            switchCase.SetNewPortList(new List<Tuple<string, SwitchCaseOutputTypes>>());
            Assert.True(_host.Design.IsDirty);
        }

        [Fact]
        public void SingletonFactoriesPlaceTheirBlockInThePalette()
        {
            // The shared instance is built by a static initializer, after the palette entry it is given.
            Assert.Equal("Toggle", ToggleDesignTimeBlockFactory.Instance.VisualHierarchy?.SubCategory);
            Assert.Equal("Value", ValueDesignTimeBlockFactory.Instance.VisualHierarchy?.SubCategory);
        }

        [Fact]
        public void FadeUpReachesTheUpperTargetAfterTheFadeTime()
        {
            var fade = _host.Create(TimeFadeBlock.Type);
            SetInputProperty(fade, TimeFadeBlock.FadeTimeInterchangeableInput.PropertyDescriptor.Identifier, 0.5);
            WaitFor(() => Equals(_host.RuntimeValue(fade, TimeFadeBlock.ResultValuePort.Identifier), 0.0));

            // What a listener to the end of the fade reads.
            object resultWhenStopped = null;
            ((RuntimeDataPort)_host.Runtime.FindBlock(fade.Id).GetPortById(TimeFadeBlock.IsFadingUpPort.Identifier)).ValueChanged += (s, e) =>
            {
                if (Equals(e.NewValue, false))
                {
                    resultWhenStopped = _host.RuntimeValue(fade, TimeFadeBlock.ResultValuePort.Identifier);
                }
            };

            var started = DateTime.UtcNow;
            ((IDesignTimeEventInPort)fade.GetPort(TimeFadeBlock.FadeUpEventPort)).OnInputEventExecutionRequested();
            WaitFor(() => Equals(_host.RuntimeValue(fade, TimeFadeBlock.IsFadingUpPort.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(fade, TimeFadeBlock.IsFadingUpPort.Identifier));

            WaitFor(() => Equals(_host.RuntimeValue(fade, TimeFadeBlock.ResultValuePort.Identifier), 100.0) && resultWhenStopped != null);
            Assert.Equal(100.0, _host.RuntimeValue(fade, TimeFadeBlock.ResultValuePort.Identifier));
            Assert.Equal(0.0, _host.RuntimeValue(fade, TimeFadeBlock.InvertedResultValuePort.Identifier));
            // The final value is written before the fade reports that it stopped.
            Assert.Equal(100.0, resultWhenStopped);
            // A full sweep takes the fade time, not less.
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(0.4));
        }
    }
}
