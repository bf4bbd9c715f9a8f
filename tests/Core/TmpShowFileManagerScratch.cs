using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SympholightCore.AppConfiguration;
using SympholightCore.ShowManagement.Persistence;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Core
{
    public class TmpShowFileManagerScratch
    {
        class M : IEditableModel { public string Text; public event EventHandler IsDirtyChanged; public bool IsDirty { get; set; } public long LastChange { get; set; } public bool ModifiedDuringLoad { get; set; } public void Reset() { Text = null; } public void Clear() { Text = null; } }
        class RW : IPersistentModelReader, IPersistentModelWriter
        {
            public M Model;
            public Type GetEditableModelType() => typeof(M);
            public Type GetPersistentModelType() => typeof(TmpModel);
            public int GetPersistentModelVersion() => 2;
            public bool LoadFromPersistentModel(IPersistentModel p) { Model.Text = ((TmpModel)p).Text; return true; }
            public bool UpdateFromPersistentModel(IPersistentModel p) => LoadFromPersistentModel(p);
            public IPersistentModel SaveToPersistentModel() => new TmpModel { Version = 2, Text = Model.Text };
        }
        class U : IPersistentModelUpdater
        {
            public Type GetPersistentModelType() => typeof(TmpModel);
            public ReadOnlyCollection<int> GetSupportedPreviousVersions() => new ReadOnlyCollection<int>(new[] { 1 });
            public IPersistentModel UpdateModel(IPersistentModel p, IList<IPersistentModel> all) => new TmpModel { Version = 2, Text = ((TmpModel)p).Text + "+v2" };
        }

        [Fact]
        public void Scratch()
        {
            if (!log4net.LogManager.GetAllRepositories().Any(r => r.Name == "Log")) log4net.LogManager.CreateRepository("Log");
            if (!log4net.LogManager.GetAllRepositories().Any(r => r.Name == "Notify")) log4net.LogManager.CreateRepository("Notify");
            if (!log4net.LogManager.GetAllRepositories().Any(r => r.Name == "TORVEREX.MediaLibrary.Util")) log4net.LogManager.CreateRepository("TORVEREX.MediaLibrary.Util");
            string root = Path.Combine(Path.GetTempPath(), "sfm" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(root);
            var ph = new PathHelper(root, root, root);
            var mm = new MediaManager(Path.Combine(root, "media"));
            var sfm = new ShowFileManager(new object(), ph, new DesignTimeContent("Show"), new PackageManager(mm, false), mm, new SympholightCore.DateTimeProvider(), null, null, null, null);
            var m = new M(); var rw = new RW { Model = m };
            sfm.RegisterModel(m); sfm.RegisterModelReader(rw); sfm.RegisterModelWriter(rw); sfm.RegisterModelUpdater(new U());
            m.Text = "hello";
            string file = Path.Combine(root, "a.lprj");
            using (var fs = File.Create(file)) Assert.True(sfm.SaveToStream(fs, false, true));
            string xml = File.ReadAllText(file);
            Assert.Contains("<SympholightShow", xml);
            sfm.CreateNewShow();
            Assert.Null(m.Text);
            Assert.Equal(LoadShowResult.Success, sfm.LoadFromFile(file));
            Assert.Equal("hello", m.Text);
            Assert.False(sfm.IsMigratedShow);
            Assert.True(File.Exists(Path.Combine(sfm.AutoSaveDirectory, "a.lprj")));
            File.WriteAllText(file, xml.Replace("Version=\"2\"", "Version=\"1\""));
            Assert.Equal(LoadShowResult.Success, sfm.LoadFromFile(file));
            Assert.Equal("hello+v2", m.Text);
            Assert.True(sfm.IsMigratedShow);
            string hfp = Path.Combine(root, "b.hfp");
            using (var fs = File.Create(hfp)) Assert.True(sfm.SaveToStream(fs, true, true));
            sfm.CreateNewShow();
            var r2 = sfm.LoadFromFile(hfp); Assert.True(r2 == LoadShowResult.Success, r2.ToString() + " " + string.Join(",", new Ionic.Zip.ZipFile(hfp).EntryFileNames));
            Assert.Equal("hello+v2", m.Text);
            Directory.Delete(root, true);
        }
    }
}
