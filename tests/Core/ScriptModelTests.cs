using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SympholightCore.Scripting.Management;
using SympholightCore.Scripting.Model;
using Xunit;

namespace Torverex.Tests.Core
{
    public class ScriptModelTests
    {
        private const string Source =
            "namespace Show\n{\n    public class Blink\n    {\n        public static void Run() { }\n    }\n\n    public class Helper\n    {\n        public int Value;\n    }\n}\n";

        [Fact]
        public void Compiled_Show_Script_Is_Found_By_Its_Executable_Class()
        {
            var model = new ScriptModel();
            var script = new Script(Guid.NewGuid(), "Blink", Source);
            model.AddScript(script);
            Assert.Equal(new[] { "Show.Blink", "Show.Helper" }, script.ClassNames);

            CompilerResults results = RoslynCompiler.CompileAssemblyFromSource(new CompilerParameters { GenerateInMemory = true }, model.Scripts.Select(s => s.Code).ToArray());
            Assert.NotNull(results.CompiledAssembly);

            int changed = 0;
            model.ShowScriptsAssemblyChanged += (s, e) => changed++;
            model.SetShowScriptAssemblyAndInfo(results.CompiledAssembly, new ReadOnlyDictionary<string, Guid>(new Dictionary<string, Guid> { { script.ClassNames[0], script.Id } }));

            Assert.Equal(1, changed);
            Assert.Equal(new[] { "Show.Blink" }, model.GetExecutableScriptClasses());
            Assert.Same(script, model.GetScriptByExecutableClassName("Show.Blink"));
            Assert.Null(model.GetScriptByExecutableClassName("Show.Helper"));
            Assert.Same(script, model.GetScriptById(script.Id));
        }

        [Fact]
        public void Saving_Edited_Code_Marks_The_Model_Dirty_And_Reset_Clears_It()
        {
            var model = new ScriptModel();
            var script = new Script(Guid.NewGuid(), "Blink", Source);
            model.AddScript(script);
            model.IsDirty = false;

            script.EditedCode = Source.Replace("Blink", "Fade");
            Assert.False(model.IsDirty);
            Assert.Equal(new[] { "Show.Blink", "Show.Helper" }, script.ClassNames);

            script.Save();
            Assert.True(model.IsDirty);
            Assert.Equal(new[] { "Show.Fade", "Show.Helper" }, script.ClassNames);

            model.Reset();
            Assert.Empty(model.Scripts);
            Assert.False(model.IsDirty);
        }
    }
}
