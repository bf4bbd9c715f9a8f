using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using SympholightCore.Scripting.Management;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Tests.Content;
using Xunit;
using EngineSequencer = Torverex.OldRenderEngine.Sequencer.Engine.Sequencer;

namespace Torverex.Tests.Core
{
    [Collection("IoC")]
    public class ScriptingAssemblyTests
    {
        private sealed class RuntimeObject : RuntimeContentObject
        {
            public RuntimeObject(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
                : base(owner, type, id, designTimeObjectIdentificator)
            {
            }
        }

        private sealed class Factory : ContentObjectFactory
        {
            public Factory(ContentObjectType type) : base(type)
            {
            }

            public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            {
                return new RuntimeObject(owner, ManufacturedType, id, designTimeObjectIdentificator);
            }
        }

        private static readonly IntPropertyDescriptor Level = new IntPropertyDescriptor("Level", "Level", ContentObjectPropertyAccess.FullAccess);

        private static readonly ContentClass LampClass = new ContentClass("Lamp", "Lamp", "A lamp", BaseContentClass.Instance, new ContentObjectPropertyDescriptor[] { Level });

        private static readonly ContentObjectType LampType = new ContentObjectType("Lamp type", "LampType", LampClass);

        /// <summary>
        /// Job 7: the scripting assembly is generated for the registered content types and compiled to a file; its
        /// classes wrap runtime objects and write their properties.
        /// </summary>
        [Fact]
        public void Scripting_Assembly_Is_Written_And_Its_Classes_Write_Runtime_Properties()
        {
            var design = new DesignTimeContent("Show");
            var runtime = new RuntimeContent();
            runtime.Register(new Factory(LampType));
            runtime.Register(new ContentMethodTests.CounterFactory());
            RuntimeContentObject lamp = runtime.EnforceInstance(design.CreateObject(LampType));
            var counter = (ContentMethodTests.Counter)runtime.Create(design.CreateObject(ContentMethodTests.CounterType));
            string dir = Path.Combine(Path.GetTempPath(), "ScriptingAssemblyTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var context = new AssemblyLoadContext("scripting-test", true);
            try
            {
                string dll = Path.Combine(dir, "SympholightScripting_" + Guid.NewGuid().ToString("N") + ".dll");
                var generator = new ScriptingAssemblyGenerator(runtime);

                bool ok = generator.CreateScriptingAssembly(dll, Path.Combine(dir, "SympholightScripting.xml"));

                Assert.True(ok, string.Join(Environment.NewLine, generator.ContentClassCompilerResults?.Errors.Cast<object>() ?? Enumerable.Empty<object>()));
                var assembly = context.LoadFromStream(new MemoryStream(File.ReadAllBytes(dll)));
                Assert.NotNull(assembly.GetType("Scripting." + ScriptingAssemblyGenerator.ContentObjectAccessorClassName));
                Type lampClass = assembly.GetType("Scripting.LampType");
                object wrapper = Activator.CreateInstance(lampClass, lamp);
                lampClass.GetProperty("Level").SetValue(wrapper, 7);
                Assert.Equal(7, lamp.FindPropertyByIdentifier("Level").GetValue());
                // The base class's interface declares both of its runtime properties, identifier and display name.
                Assert.Equal(2, assembly.GetType("Scripting.IRuntimeContentObject").GetProperties().Length);

                // A content method with In, InOut and Out arguments: ref and out come back from the object.
                Type counterClass = assembly.GetType("Scripting.TESTCounterType");
                var args = new object[] { 3, 10, null };
                object result = counterClass.GetMethod("Add").Invoke(Activator.CreateInstance(counterClass, counter), args);
                Assert.Equal(new object[] { 3, 3, 13, "added 3" }, new[] { result, counter.Count, args[1], args[2] });
            }
            finally
            {
                context.Unload();
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Job 7 with the content types the core registers (identifiers with dots, spaces and guids): the assembly
        /// compiles, the accessor finds an object's class by its type identifier, and a content method called through
        /// the class reaches the runtime object (the mutex group plays the sequence chosen by index).
        /// </summary>
        [Fact]
        public void Scripting_Assembly_Of_The_Registered_Types_Compiles_And_Calls_Content_Methods()
        {
            // Sequences find their mutex group in the container's runtime content.
            Torverex.Tests.Render.RenderTestSupport.Bootstrap();
            var runtime = IoC.Get<RuntimeContent>();
            RegisteredContentTypes.Register(runtime);
            var design = new DesignTimeContent("Show");
            var groupSpec = design.CreateObject(MutexGroup.Type);
            groupSpec.SetPropertyValue(MutexGroup.PropertyDescriptorMutexId, 3);
            groupSpec.SetPropertyValue(BaseContentClass.PropertyIdentifier, "Group");
            var group = (MutexGroupImpl)runtime.Create(groupSpec);
            var sequencer = new EngineSequencer("Sequencer", new ChannelsManager[0]);
            SequenceImpl CreateSequence(int position)
            {
                var spec = design.CreateObject(Sequence.Type);
                spec.SetPropertyValue(Sequence.PropertyExcludeCollection, 3);
                spec.SetPropertyValue(Sequence.PropertyMutexPosition, position);
                var sequence = (SequenceImpl)runtime.Create(spec);
                sequence.Sequencer = sequencer;
                group.AddSequence(sequence);
                return sequence;
            }
            SequenceImpl first = CreateSequence(0), second = CreateSequence(1);
            string dir = Path.Combine(Path.GetTempPath(), "ScriptingAssemblyTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var context = new AssemblyLoadContext("scripting-registered-test", true);
            try
            {
                string dll = Path.Combine(dir, "SympholightScripting_" + Guid.NewGuid().ToString("N") + ".dll");
                var generator = new ScriptingAssemblyGenerator(runtime);

                bool ok = generator.CreateScriptingAssembly(dll, Path.Combine(dir, "SympholightScripting.xml"));

                Assert.True(ok, string.Join(Environment.NewLine, generator.ContentClassCompilerResults?.Errors.Cast<object>().Take(20) ?? Enumerable.Empty<object>()));
                var assembly = context.LoadFromStream(new MemoryStream(File.ReadAllBytes(dll)));
                Type accessor = assembly.GetType("Scripting." + ScriptingAssemblyGenerator.ContentObjectAccessorClassName);
                accessor.GetProperty("RuntimeContent").SetValue(null, runtime);
                accessor.GetProperty("DesignTimeContent").SetValue(null, design);
                object wrapper = accessor.GetMethod("GetObject").Invoke(null, new object[] { "Group" });
                Assert.Equal("Scripting." + IdentifierCreator.CreateIdentifierFromPrettyString(MutexGroup.Type.Identifier), wrapper.GetType().FullName);

                wrapper.GetType().GetMethod("GotoSequence").Invoke(wrapper, new object[] { 1 });

                Assert.True(second.IsActive);
                Assert.False(first.IsActive);
                Assert.Same(group, second.MutexGroup);
            }
            finally
            {
                context.Unload();
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                IoC.Dispose();
            }
        }
    }
}
