using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using SympholightCore.Scripting.Management;
using Torverex.Content.Model;
using Xunit;

namespace Torverex.Tests.Core
{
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
            RuntimeContentObject lamp = runtime.EnforceInstance(design.CreateObject(LampType));
            string dir = Path.Combine(Path.GetTempPath(), "ScriptingAssemblyTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var context = new AssemblyLoadContext("scripting-test", true);
            try
            {
                string dll = Path.Combine(dir, "SympholightScripting.dll");
                var generator = new ScriptingAssemblyGenerator(runtime);

                bool ok = generator.CreateScriptingAssembly(dll, Path.Combine(dir, "SympholightScripting.xml"));

                Assert.True(ok, string.Join(Environment.NewLine, generator.ContentClassCompilerResults?.Errors.Cast<object>() ?? Enumerable.Empty<object>()));
                var assembly = context.LoadFromStream(new MemoryStream(File.ReadAllBytes(dll)));
                Assert.NotNull(assembly.GetType("Scripting." + ScriptingAssemblyGenerator.ContentObjectAccessorClassName));
                Type lampClass = assembly.GetType("Scripting.LampType");
                object wrapper = Activator.CreateInstance(lampClass, lamp);
                lampClass.GetProperty("Level").SetValue(wrapper, 7);
                Assert.Equal(7, lamp.FindPropertyByIdentifier("Level").GetValue());
            }
            finally
            {
                context.Unload();
                try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
