using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SympholightCore.Scripting.Model;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.ScriptModel;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Xunit;

namespace Torverex.Tests.Core
{
    public class ScriptPersistenceTests
    {
        private static PersistentModel RoundTrip(PersistentModel model)
        {
            var serializer = new XmlSerializer(typeof(PersistentModel));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, model);
                stream.Position = 0;
                return (PersistentModel)serializer.Deserialize(stream);
            }
        }

        [Fact]
        public void Saved_Scripts_Are_Read_Back_Into_A_New_Model()
        {
            var source = new ScriptModel();
            var script = new Script(Guid.NewGuid(), "Blink", "public class Blink { public static void Run() { } }");
            script.EditedCode = "unsaved";
            source.AddScript(script);

            PersistentModel stored = RoundTrip((PersistentModel)new PersistentScriptModelWriter(source).SaveToPersistentModel());

            var target = new ScriptModel();
            Assert.True(new PersistentScriptModelReader(target).LoadFromPersistentModel(stored));
            Script loaded = Assert.Single(target.Scripts);
            Assert.Equal(script.Id, loaded.Id);
            Assert.Equal("Blink", loaded.ClassName);
            Assert.Equal(script.Code, loaded.Code);
        }

        [Fact]
        public void Version_1_Scripts_Get_Ids_And_Only_Version_2_Is_Read()
        {
            var old = new PersistentScriptModel { Version = 1, Scripts = new List<PersistentScript> { new PersistentScript { Name = "Old", Code = "public class Old { }" } } };
            var target = new ScriptModel();
            var reader = new PersistentScriptModelReader(target);
            Assert.False(reader.LoadFromPersistentModel(old));

            var updated = (PersistentScriptModel)new PersistentScriptModelUpdater1To2().UpdateModel(old, new List<IPersistentModel> { old });
            Assert.Equal(2, updated.Version);
            Assert.NotEqual(Guid.Empty, updated.Scripts[0].Id);
            Assert.True(reader.LoadFromPersistentModel(RoundTrip(updated)));
            Assert.Equal(updated.Scripts[0].Id, target.Scripts.Single().Id);
        }
    }
}
