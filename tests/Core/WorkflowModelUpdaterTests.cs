using System;
using System.Collections.Generic;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Xunit;

namespace Torverex.Tests.Core
{
    public class WorkflowModelUpdaterTests
    {
        private static PersistentWorkflowModel OldModel(out PersistentWorkflowBlock block)
        {
            block = new PersistentWorkflowBlock
            {
                Id = Guid.NewGuid(),
                Type = "PlainBlock",
                PosX = 100,
                PosY = 100,
                Properties = new List<PersistentWorkflowProperty>
                {
                    new PersistentWorkflowProperty { Identifier = "Key", Value = "A", ValueType = "Char" },
                    new PersistentWorkflowProperty { Identifier = "Gain", Value = "0.5", ValueType = "Float" }
                },
                Ports = new List<PersistentWorkflowPort>(),
                InterchangeableInputs = new List<PersistentWorkflowInterchangeableInput>()
            };
            return new PersistentWorkflowModel
            {
                Version = 3,
                Blocks = new List<PersistentWorkflowBlock> { block },
                Connections = new List<PersistentWorkflowConnection>()
            };
        }

        /// <summary>Job 3 (import of an older workflow model): version 3 goes through 3->4 and 4->5.</summary>
        [Fact]
        public void Version_3_Workflow_Model_Is_Updated_To_Version_5()
        {
            var model = OldModel(out var block);
            var all = new List<IPersistentModel> { model };

            var updated = new PersistentWorkflowModelUpdater4To5().UpdateModel(new PersistentWorkflowModelUpdater3To4().UpdateModel(model, all), all);

            Assert.Equal(5, updated.Version);
            Assert.Equal("65", block.Properties[0].Value);
            Assert.Equal(Int64DataType.Instance.Name, block.Properties[0].ValueType);
            Assert.Equal(DoubleDataType.Instance.Name, block.Properties[1].ValueType);
            Assert.Equal(165, block.PosX, 6);
            Assert.Equal(130, block.PosY, 6);
        }

        /// <summary>Job 3: the registered updaters form a chain without gaps from version 3 to the version the reader takes.</summary>
        [Fact]
        public void Version_3_Workflow_Model_Reaches_The_Read_Version_Through_The_Updater_Chain()
        {
            var updaters = new IPersistentModelUpdater[]
            {
                new PersistentWorkflowModelUpdater3To4(), new PersistentWorkflowModelUpdater4To5(), new PersistentWorkflowModelUpdater5To6(),
                new PersistentWorkflowModelUpdater6To7(), new PersistentWorkflowModelUpdater7To8(), new PersistentWorkflowModelUpdater8To10(),
                new PersistentWorkflowModelUpdater9To10(), new PersistentWorkflowModelUpdater10To11(), new PersistentWorkflowModelUpdater11To12(),
                new PersistentWorkflowModelUpdater12To13()
            };
            IPersistentModel model = OldModel(out _);
            var all = new List<IPersistentModel> { model };

            for (int step = 0; step < updaters.Length && model.Version != SympholightCore.Workflow.Model.PersistentModelReader.PersistentModelVersion; step++)
            {
                var updater = Array.Find(updaters, u => u.GetSupportedPreviousVersions().Contains(model.Version));
                Assert.True(updater != null, "no updater from version " + model.Version);
                model = updater.UpdateModel(model, all);
            }

            Assert.Equal(SympholightCore.Workflow.Model.PersistentModelReader.PersistentModelVersion, model.Version);
        }

        [Fact]
        public void Updater_Leaves_Other_Versions_Untouched()
        {
            var model = OldModel(out var block);
            model.Version = 4;

            var result = new PersistentWorkflowModelUpdater3To4().UpdateModel(model, new List<IPersistentModel> { model });

            Assert.Equal(4, result.Version);
            Assert.Equal("Char", block.Properties[0].ValueType);
        }

        /// <summary>
        /// Version 12 to 13 removes a template block's inputs of a template port block that no longer exists, and keeps
        /// an input whose property has no block Guid prefix instead of failing the whole model.
        /// </summary>
        [Fact]
        public void Version_12_Template_Block_Keeps_A_Plain_Input_And_Loses_An_Orphan_One()
        {
            var plain = new PersistentWorkflowInterchangeableInput { Type = InterchangeableInputType.Property, Property = new PersistentWorkflowProperty { Identifier = "Count", Value = "1" } };
            var orphan = new PersistentWorkflowInterchangeableInput { Type = InterchangeableInputType.Property, Property = new PersistentWorkflowProperty { Identifier = Guid.NewGuid() + ":Value", Value = "2" } };
            var template = new PersistentWorkflowBlock
            {
                Id = Guid.NewGuid(),
                Type = TemplateBlock.Type.Identifier,
                Properties = new List<PersistentWorkflowProperty>(),
                Ports = new List<PersistentWorkflowPort>(),
                InterchangeableInputs = new List<PersistentWorkflowInterchangeableInput> { plain, orphan }
            };
            var model = new PersistentWorkflowModel { Version = 12, Blocks = new List<PersistentWorkflowBlock> { template }, Connections = new List<PersistentWorkflowConnection>() };

            Assert.Equal(13, new PersistentWorkflowModelUpdater12To13().UpdateModel(model, new List<IPersistentModel> { model }).Version);

            Assert.Equal(new[] { plain }, template.InterchangeableInputs);
        }
    }
}
