using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using SympholightCore.Scripting.Model;
using SympholightCore.Workflow.Blocks.Misc;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// A class of the show's script assembly (here: this test assembly, compiled already).
    /// </summary>
    public static class WorkflowTestScripts
    {
        /// <summary>
        /// Released by the test that holds the script up.
        /// </summary>
        public static readonly ManualResetEventSlim Release = new ManualResetEventSlim(false);

        public static double Twice(double value)
        {
            return value * 2;
        }

        public static double WaitForRelease(double value)
        {
            Release.Wait(TimeSpan.FromSeconds(10));
            return value;
        }
    }

    /// <summary>
    /// The script block of a running workflow calling a function of the show's scripts.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksScriptTests : IDisposable
    {
        private readonly WorkflowScheduler _scheduler = new WorkflowScheduler();
        private readonly RuntimeWorkflowModel _runtime;
        private readonly DesignTimeWorkflowModel _design;
        private readonly WorkflowRuntimeUpdater _updater;
        private readonly ScriptModel _scripts = new ScriptModel();
        private readonly Guid _tab;

        public BlocksScriptTests()
        {
            _scripts.SetShowScriptAssemblyAndInfo(typeof(WorkflowTestScripts).Assembly,
                new ReadOnlyDictionary<string, Guid>(new Dictionary<string, Guid> { { typeof(WorkflowTestScripts).FullName, Guid.NewGuid() } }));
            _design = new DesignTimeWorkflowModel();
            _runtime = new RuntimeWorkflowModel(_scheduler, null);
            _updater = new WorkflowRuntimeUpdater(_design, _runtime, true);
            _design.RegisterBlockFactory(new ScriptDesignTimeBlockFactory(_design, _scripts));
            _runtime.RegisterBlockFactory(new ScriptRuntimeBlockFactory(_design, _scripts));
            _design.RegisterBlockFactory(SympholightCore.Workflow.Blocks.Mathematics.Model.MathDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(SympholightCore.Workflow.Blocks.Mathematics.Engine.MathRuntimeBlockFactory.Instance);
            _scheduler.Initialize();
            _tab = _design.CreateTab("Main").TabIdentifier;
        }

        public void Dispose()
        {
            _scheduler.Deinitialize();
            _runtime.Dispose();
            Torverex.Base.IoC.Dispose();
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
        public void ScriptFunctionGetsItsParameterAndDrivesTheReturnValue()
        {
            var block = _design.CreateDesignTimeBlock(ScriptBlock.Type, 0, 0, _tab, typeof(WorkflowTestScripts).FullName, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            block.GetProperty(ScriptBlock.PropertyClass).Value = typeof(WorkflowTestScripts).FullName;
            block.GetProperty(ScriptBlock.PropertyFunction).Value = nameof(WorkflowTestScripts.Twice);
            var input = block.InterchangeableInputs.First(i => i.Identifier == "value");
            input.CurrentContentType = InterchangeableInputType.Property;
            ((IDesignTimeBlockProperty<double>)input.CurrentContent).Value = 21.0;
            WaitFor(() => _runtime.FindBlock(block.Id)?.GetPortById("ReturnValue") != null);

            ((IDesignTimeEventInPort)block.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();

            WaitFor(() => Equals((_runtime.FindBlock(block.Id)?.GetPortById("ReturnValue") as RuntimeDataPort)?.CurrentValue, 42.0));
            Assert.Equal(42.0, ((RuntimeDataPort)_runtime.FindBlock(block.Id).GetPortById("ReturnValue")).CurrentValue);
        }

        [Fact]
        public void AScriptPastItsTimeoutNoLongerHoldsUpTheWorkflow()
        {
            var block = _design.CreateDesignTimeBlock(ScriptBlock.Type, 0, 0, _tab, typeof(WorkflowTestScripts).FullName, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            block.GetProperty(ScriptBlock.PropertyClass).Value = typeof(WorkflowTestScripts).FullName;
            block.GetProperty(ScriptBlock.PropertyFunction).Value = nameof(WorkflowTestScripts.WaitForRelease);
            block.GetProperty(ScriptBlock.PropertyTimeout).Value = 200L;
            var math = _design.CreateDesignTimeBlock(SympholightCore.Workflow.Blocks.Mathematics.Model.MathBlock.Type, 0, 0, _tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            math.GetProperty(SympholightCore.Workflow.Blocks.Mathematics.Model.MathBlock.Formula).Value = "x0*3";
            var x0 = math.InterchangeableInputs.First(i => i.Identifier == "x0");
            x0.CurrentContentType = InterchangeableInputType.Property;
            WaitFor(() => _runtime.FindBlock(block.Id)?.GetPortById("ReturnValue") != null);
            WorkflowTestScripts.Release.Reset();
            try
            {
                ((IDesignTimeEventInPort)block.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();
                // The workflow runs one block at a time: the next one runs once the script block
                // has given up waiting for its script.
                ((IDesignTimeBlockProperty<double>)x0.CurrentContent).Value = 5.0;
                WaitFor(() => Equals((_runtime.FindBlock(math.Id)?.GetPortById("Result") as RuntimeDataPort)?.CurrentValue, 15.0));
                Assert.Equal(15.0, ((RuntimeDataPort)_runtime.FindBlock(math.Id).GetPortById("Result")).CurrentValue);
            }
            finally
            {
                WorkflowTestScripts.Release.Set();
            }
        }
    }
}
