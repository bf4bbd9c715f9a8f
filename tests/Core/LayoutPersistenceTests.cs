using System;
using System.Linq;
using SympholightCore.Arrangement;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Xunit;

namespace Torverex.Tests.Core
{
    public class LayoutPersistenceTests
    {
        /// <summary>
        /// A show's layouts are written and read back by the core's layout writer and reader, as a
        /// show save and load do; a loaded layout keeps its saved name ("Layout # 1" became
        /// "Layout # # 1" on every load while the reader made the name unique again).
        /// </summary>
        [Fact]
        public void Loaded_Layout_Keeps_Its_Saved_Name()
        {
            string name = "Stage" + Guid.NewGuid().ToString("N").Substring(0, 6) + " # 1";
            var saved = new LayoutModel();
            saved.CreateLayout(Guid.NewGuid(), name, 2, 250, 250, false);

            var persistent = new PersistentLayoutModelWriter(saved).SaveToPersistentModel();
            var loaded = new LayoutModel();
            Assert.True(new PersistentLayoutModelReader(loaded, new SystemModel()).LoadFromPersistentModel(persistent));

            Assert.Equal(name, Assert.Single(loaded.Layouts).Name);
        }
    }
}
