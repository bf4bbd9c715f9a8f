using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using SympholightCore;
using SympholightCore.AppConfiguration;
using SympholightCore.Scripting.Model;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.ContentModel;
using SympholightCore.ShowManagement.Persistence.ScriptModel;
using SympholightCore.ShowManagement.Persistence.SystemModel;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Model.TemplateTargetUpdater;
using SympholightCore.Workflow.Persistence;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Sympholight.EDmx;
using Xunit;
using LayoutModel = Torverex.Devices.Arrangement.LayoutModel;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// Job 3 of the core start: shows are saved and read back through the show file manager with the
    /// readers, writers and model updaters registered as the core registers them.
    /// </summary>
    public sealed class ShowFileUpdaterChainTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ShowFileUpdaterChainTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private sealed class Show
        {
            public ShowFileManager Manager;
            public ModelLifetimeManager Models;
            public ShowSettingsContainer Settings;
        }

        private Show CreateShow()
        {
            // The DMX repositories take no part in these models; they only fill the model manager.
            var models = new ModelLifetimeManager(new SystemModel(), new RdmDesignTimeModel(), new ScriptModel(), new LayoutModel(),
                (ArtNetUniverseRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(ArtNetUniverseRepositorySympholight)),
                (StreamingAcnUniverseRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(StreamingAcnUniverseRepositorySympholight)),
                (SequenceRepositorySympholight)RuntimeHelpers.GetUninitializedObject(typeof(SequenceRepositorySympholight)),
                false);
            var media = new MediaManager(Path.Combine(_root, "media"));
            var paths = new PathHelper(Path.Combine(_root, "common"), Path.Combine(_root, "settings"), Path.Combine(_root, "data"));
            var manager = new ShowFileManager(models, paths, models.DesignTimeContent, new PackageManager(media, false), media, new DateTimeProvider(), null, null, null, null);
            var settings = new ShowSettingsContainer();
            var types = new ContentObjectType[0];

            manager.RegisterModel(models.SystemModel);
            manager.RegisterModel(models.DesignTimeContent);
            manager.RegisterModel(models.ScriptModel);
            manager.RegisterModel(models.DesignTimeWorkflowModel);

            manager.RegisterModelReader(new SympholightCore.ShowManagement.Persistence.ShowSettings.PersistentModelReader(settings));
            manager.RegisterModelReader(new SympholightCore.ShowManagement.Persistence.SystemModel.PersistentModelReader(models.SystemModel));
            manager.RegisterModelReader(new SympholightCore.ContentModel.PersistentModelReader(models.DesignTimeContent, types));
            manager.RegisterModelReader(new PersistentScriptModelReader(models.ScriptModel));
            manager.RegisterModelReader(new SympholightCore.Workflow.Model.PersistentModelReader(models.DesignTimeWorkflowModel));

            manager.RegisterModelWriter(new SympholightCore.ShowManagement.Persistence.ShowSettings.PersistentModelWriter(settings));
            manager.RegisterModelWriter(new SympholightCore.ShowManagement.Persistence.SystemModel.PersistentModelWriter(models.SystemModel));
            manager.RegisterModelWriter(new SympholightCore.ContentModel.PersistentModelWriter(models.DesignTimeContent, null));
            manager.RegisterModelWriter(new PersistentScriptModelWriter(models.ScriptModel));
            manager.RegisterModelWriter(new SympholightCore.Workflow.Model.PersistentModelWriter(models.DesignTimeWorkflowModel));

            manager.RegisterModelUpdater(new PersistentSystemModelUpdater1To2(settings));
            manager.RegisterModelUpdater(new PersistentSystemModelUpdater2To3(settings));
            manager.RegisterModelUpdater(new PersistentSystemModelUpdater3To4());
            manager.RegisterModelUpdater(new PersistentSystemModelUpdater4To5());
            manager.RegisterModelUpdater(new PersistentSystemModelUpdater5To6());
            manager.RegisterModelUpdater(new PersistentSystemModelUpdater6To7());
            manager.RegisterModelUpdater(new PersistentScriptModelUpdater1To2());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater1To2());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater2To3());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater3To4());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater4To5());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater5To6());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater6To7());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater7To8());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater8To10());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater9To10());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater10To11());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater11To12());
            manager.RegisterModelUpdater(new PersistentWorkflowModelUpdater12To13());
            manager.RegisterModelUpdater(new PersistentContentModelUpdater2To3(models.LayoutModel, types));
            manager.RegisterModelUpdater(new PersistentContentModelUpdater3To4());
            manager.RegisterModelUpdater(new PersistentContentModelUpdater4To5(media));
            manager.RegisterModelUpdater(new PersistentContentModelUpdater5To6());
            manager.RegisterModelUpdater(new PersistentContentModelUpdater6To7());

            return new Show { Manager = manager, Models = models, Settings = settings };
        }

        private LoadShowResult Load(Show show, string xml, string name)
        {
            string path = Path.Combine(_root, name);
            File.WriteAllText(path, xml, Encoding.UTF8);
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return show.Manager.LoadFromStream(stream, false, false, path);
            }
        }

        /// <summary>
        /// A show of old model versions: topology 1, content 2, script 1 (no script id), workflow 1.
        /// </summary>
        private static string OldShow(int systemVersion = 1) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<SympholightShow xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"1\" ShowId=\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\">" +
            "<Models>" +
            "<Model xsi:type=\"PersistentShowSettingsContainer\" Version=\"1\"><Settings><Setting Name=\"Location\" Value=\"Hall\" /></Settings></Model>" +
            "<Model xsi:type=\"PersistentSystemModel\" Version=\"" + systemVersion + "\" BussesLocked=\"false\"><Devices /><BusConnections /></Model>" +
            "<Model xsi:type=\"PersistentContentModel\" Version=\"2\"><ContentObjects /></Model>" +
            "<Model xsi:type=\"PersistentScriptModel\" Version=\"1\"><Scripts><Script Name=\"Blink\"><Code>public class Blink { }</Code></Script></Scripts></Model>" +
            "<Model xsi:type=\"PersistentWorkflowModel\" Version=\"1\"><Tabs /><Blocks /><Connections /><SignalFlags /></Model>" +
            "</Models>" +
            "</SympholightShow>";

        [Fact]
        public void Show_Saved_At_The_Current_Version_Is_Read_Back_Without_Migration()
        {
            var source = CreateShow();
            var script = new Script(Guid.NewGuid(), "Blink", "public class Blink { }");
            source.Models.ScriptModel.AddScript(script);
            source.Settings.SaveSetting("Location", "Hall");

            string xml;
            using (var stream = new MemoryStream())
            {
                Assert.True(source.Manager.SaveToStream(stream, false, true));
                xml = Encoding.UTF8.GetString(stream.ToArray());
            }

            var target = CreateShow();
            Assert.Equal(LoadShowResult.Success, Load(target, xml, "current.lprj"));

            Assert.False(target.Manager.IsMigratedShow);
            Assert.Equal(source.Manager.ShowId, target.Manager.ShowId);
            Assert.Equal(script.Id, target.Models.ScriptModel.Scripts.Single().Id);
            Assert.True(target.Settings.TryGetValue("Location", out string location, null));
            Assert.Equal("Hall", location);
        }

        [Fact]
        public void Show_Of_Old_Model_Versions_Is_Updated_Step_By_Step_And_Read()
        {
            var target = CreateShow();

            Assert.Equal(LoadShowResult.Success, Load(target, OldShow(), "old.lprj"));

            Assert.True(target.Manager.IsMigratedShow);
            Script script = target.Models.ScriptModel.Scripts.Single();
            Assert.Equal("Blink", script.ClassName);
            Assert.NotEqual(Guid.Empty, script.Id);
            Assert.True(target.Settings.TryGetValue("Location", out string location, null));
            Assert.Equal("Hall", location);

            // Saved again, every model carries the version its reader takes.
            using (var stream = new MemoryStream())
            {
                Assert.True(target.Manager.SaveToStream(stream, false, true));
                stream.Position = 0;
                var saved = PersistentShowFile.FromXml(stream);
                Assert.Equal(PersistentModelWriter.PersistentModelVersion, saved.Models.OfType<PersistentSystemModel>().Single().Version);
                Assert.Equal(SympholightCore.Workflow.Model.PersistentModelReader.PersistentModelVersion, saved.Models.OfType<PersistentWorkflowModel>().Single().Version);
                Assert.Equal(SympholightCore.ContentModel.PersistentModelReader.PersistentModelVersion, saved.Models.OfType<PersistentContentModel>().Single().Version);
            }
            Assert.False(target.Manager.IsMigratedShow);
        }

        [Fact]
        public void Show_With_A_Model_Version_No_Updater_Takes_Is_Refused()
        {
            var target = CreateShow();

            Assert.Equal(LoadShowResult.ModelVersionMismatch, Load(target, OldShow(systemVersion: 0), "too-old.lprj"));

            Assert.Empty(target.Models.ScriptModel.Scripts);
            Assert.Null(target.Manager.ShowName);
        }
        private bool ImportTemplate(int targetWorkflowModelVersion, out IPersistentWorkflowTemplate imported)
        {
            Directory.CreateDirectory(_root);
            string path = Path.Combine(_root, "template" + targetWorkflowModelVersion + ".xml");
            var template = new PersistentWorkflowTemplate
            {
                TemplateId = Guid.NewGuid(),
                Name = "Old template",
                PersistentWorkflowTemplateVersion = 0,
                TargetWorkflowModelVersion = targetWorkflowModelVersion,
                Blocks = new List<PersistentWorkflowBlock>(),
                Connections = new List<PersistentWorkflowConnection>(),
                SignalFlags = new List<PersistentWorkflowSignalFlag>()
            };
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(PersistentWorkflowTemplate)).Serialize(stream, template);
            }

            // Registered as the core registers them.
            var importer = new PersistentWorkflowTemplateImporter();
            importer.RegisterWorkflowTemplateUpdater(new WorkflowTemplateTargetUpdater9To10());
            importer.RegisterWorkflowTemplateUpdater(new WorkflowTemplateTargetUpdater10To11());
            importer.RegisterWorkflowTemplateUpdater(new WorkflowTemplateTargetUpdater11To12());
            importer.RegisterWorkflowTemplateUpdater(new WorkflowTemplateTargetUpdater12To13());
            return importer.Import(path, out imported);
        }

        [Fact]
        public void Workflow_Template_Of_Model_Version_9_Is_Updated_To_13_On_Import()
        {
            Assert.True(ImportTemplate(9, out IPersistentWorkflowTemplate imported));

            Assert.Equal(13, imported.TargetWorkflowModelVersion);
            Assert.Equal(0, imported.PersistentWorkflowTemplateVersion);
            Assert.True(imported.HasUnsavedUpdaterChanges);
        }

        [Fact]
        public void Workflow_Template_Older_Than_The_First_Template_Updater_Is_Refused()
        {
            Assert.False(ImportTemplate(8, out IPersistentWorkflowTemplate imported));

            Assert.Equal(8, imported.TargetWorkflowModelVersion);
        }
    }
}
