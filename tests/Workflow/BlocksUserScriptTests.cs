using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SympholightCore.Scripting.Management;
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
    /// The script block of a running workflow calling a user script that the core's script compiler
    /// (Roslyn) has just compiled from its source.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksUserScriptTests : IDisposable
    {
        private const string Source =
            "public static class LampScript { public static double Dim(double level) { return level < 10 ? 0 : level / 2; } }";

        private readonly ScriptModel _scripts = new ScriptModel();
        private readonly WorkflowTestHost _host;

        public BlocksUserScriptTests()
        {
            CompilerResults results = ScriptCompiler.Compile(null, new[] { Source }, out _, new CompilerParameters { GenerateInMemory = true });
            Assert.False(results.Errors.HasErrors);
            _scripts.SetShowScriptAssemblyAndInfo(results.CompiledAssembly,
                new ReadOnlyDictionary<string, Guid>(new Dictionary<string, Guid> { { "LampScript", Guid.NewGuid() } }));
            _host = new WorkflowTestHost(design =>
            [
                (new ScriptDesignTimeBlockFactory(design, _scripts), new ScriptRuntimeBlockFactory(design, _scripts))
            ]);
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        [Fact]
        public void CompiledUserScriptRunsInTheScriptBlock()
        {
            var block = _host.Create(ScriptBlock.Type, "LampScript");
            block.GetProperty(ScriptBlock.PropertyClass).Value = "LampScript";
            block.GetProperty(ScriptBlock.PropertyFunction).Value = "Dim";
            SetInputProperty(block, "level", 80.0);
            WaitFor(() => _host.Runtime.FindBlock(block.Id)?.GetPortById("ReturnValue") != null);

            ((IDesignTimeEventInPort)block.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();
            WaitFor(() => Equals(_host.RuntimeValue(block, "ReturnValue"), 40.0));
            Assert.Equal(40.0, _host.RuntimeValue(block, "ReturnValue"));

            SetInputProperty(block, "level", 5.0);
            ((IDesignTimeEventInPort)block.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();
            WaitFor(() => Equals(_host.RuntimeValue(block, "ReturnValue"), 0.0));
            Assert.Equal(0.0, _host.RuntimeValue(block, "ReturnValue"));
        }
    }
}
