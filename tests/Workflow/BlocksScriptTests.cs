using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using SympholightCore.Scripting.Model;
using SympholightCore.Workflow.Blocks.Misc;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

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
        private readonly ScriptModel _scripts = new ScriptModel();
        private readonly WorkflowTestHost _host;

        public BlocksScriptTests()
        {
            _scripts.SetShowScriptAssemblyAndInfo(typeof(WorkflowTestScripts).Assembly,
                new ReadOnlyDictionary<string, Guid>(new Dictionary<string, Guid> { { typeof(WorkflowTestScripts).FullName, Guid.NewGuid() } }));
            _host = new WorkflowTestHost(design =>
            [
                (new ScriptDesignTimeBlockFactory(design, _scripts), new ScriptRuntimeBlockFactory(design, _scripts)),
                (SympholightCore.Workflow.Blocks.Mathematics.Model.MathDesignTimeBlockFactory.Instance, SympholightCore.Workflow.Blocks.Mathematics.Engine.MathRuntimeBlockFactory.Instance)
            ]);
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        [Fact]
        public void ScriptFunctionGetsItsParameterAndDrivesTheReturnValue()
        {
            var block = _host.Create(ScriptBlock.Type, typeof(WorkflowTestScripts).FullName);
            block.GetProperty(ScriptBlock.PropertyClass).Value = typeof(WorkflowTestScripts).FullName;
            block.GetProperty(ScriptBlock.PropertyFunction).Value = nameof(WorkflowTestScripts.Twice);
            SetInputProperty(block, "value", 21.0);
            WaitFor(() => _host.Runtime.FindBlock(block.Id)?.GetPortById("ReturnValue") != null);

            ((IDesignTimeEventInPort)block.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();

            WaitFor(() => Equals(_host.RuntimeValue(block, "ReturnValue"), 42.0));
            Assert.Equal(42.0, _host.RuntimeValue(block, "ReturnValue"));
        }

        [Fact]
        public void AScriptPastItsTimeoutNoLongerHoldsUpTheWorkflow()
        {
            var block = _host.Create(ScriptBlock.Type, typeof(WorkflowTestScripts).FullName);
            block.GetProperty(ScriptBlock.PropertyClass).Value = typeof(WorkflowTestScripts).FullName;
            block.GetProperty(ScriptBlock.PropertyFunction).Value = nameof(WorkflowTestScripts.WaitForRelease);
            block.GetProperty(ScriptBlock.PropertyTimeout).Value = 200L;
            var math = _host.Create(SympholightCore.Workflow.Blocks.Mathematics.Model.MathBlock.Type);
            math.GetProperty(SympholightCore.Workflow.Blocks.Mathematics.Model.MathBlock.Formula).Value = "x0*3";
            var x0 = InputProperty<double>(math, "x0");
            WaitFor(() => _host.Runtime.FindBlock(block.Id)?.GetPortById("ReturnValue") != null);
            WorkflowTestScripts.Release.Reset();
            try
            {
                ((IDesignTimeEventInPort)block.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();
                // The workflow runs one block at a time: the next one runs once the script block
                // has given up waiting for its script.
                x0.Value = 5.0;
                WaitFor(() => Equals(_host.RuntimeValue(math, "Result"), 15.0));
                Assert.Equal(15.0, _host.RuntimeValue(math, "Result"));
            }
            finally
            {
                WorkflowTestScripts.Release.Set();
            }
        }
    }
}
