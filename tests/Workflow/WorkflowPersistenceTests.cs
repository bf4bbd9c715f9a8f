using System;
using System.Globalization;
using System.Linq;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// A workflow saved into the show's workflow model and loaded again, as the show file manager
    /// does: ports with several attributes keep each attribute's value, per port.
    /// </summary>
    [Collection("IoC")]
    public sealed class WorkflowPersistenceTests
    {
        private static DesignTimeWorkflowModel Model(out Guid tab)
        {
            var model = new DesignTimeWorkflowModel();
            model.RegisterBlockFactory(new TimeTriggerDesignTimeBlockFactory(new SympholightCore.DateTimeProvider()));
            tab = model.CreateTab("Main").TabIdentifier;
            return model;
        }

        [Fact]
        public void SavedPortAttributesAreLoadedIntoTheirOwnPort()
        {
            var saved = Model(out Guid tab);
            var first = saved.CreateDesignTimeBlock(TimeTriggerBlock.Type, 0, 0, tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            var second = saved.CreateDesignTimeBlock(TimeTriggerBlock.Type, 0, 0, tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            int id = PortAttribute.GetAttributeId(typeof(ResumeAfterPauseBehaviorPortAttribute));
            var output = first.GetPort(TimeTriggerBlock.NextEventDateTime);
            // The next-event output carries three attributes; this one is changed on the first block only.
            Assert.True(output.Attributes.Count(a => a != null) > 1);
            ((ResumeAfterPauseBehaviorPortAttribute)output.GetAttribute(id)).ResumeAfterPauseBehavior = ResumeAfterPauseBehavior.ScheduleBlock;

            var persistent = (PersistentWorkflowModel)new PersistentModelWriter(saved).SaveToPersistentModel();
            var loaded = Model(out _);
            Assert.True(new PersistentModelReader(loaded).LoadFromPersistentModel(persistent));

            Assert.Equal(ResumeAfterPauseBehavior.ScheduleBlock,
                ((ResumeAfterPauseBehaviorPortAttribute)loaded.FindBlockByBlockId(first.Id).GetPort(TimeTriggerBlock.NextEventDateTime).GetAttribute(id)).ResumeAfterPauseBehavior);
            Assert.NotEqual(ResumeAfterPauseBehavior.ScheduleBlock,
                ((ResumeAfterPauseBehaviorPortAttribute)loaded.FindBlockByBlockId(second.Id).GetPort(TimeTriggerBlock.NextEventDateTime).GetAttribute(id)).ResumeAfterPauseBehavior);
        }

        [Fact]
        public void ConnectionsAfterOneWithAnUnreadableColourAreLoaded()
        {
            var saved = Model(out Guid tab);
            saved.RegisterBlockFactory(ToggleDesignTimeBlockFactory.Instance);
            var trigger = saved.CreateDesignTimeBlock(TimeTriggerBlock.Type, 0, 0, tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            for (var i = 0; i < 3; i++)
            {
                var toggle = saved.CreateDesignTimeBlock(ToggleBlock.Type, 0, 0, tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
                trigger.GetPort(TimeTriggerBlock.Trigger).Connect(toggle.GetPort(ToggleBlock.TriggerPort));
            }
            var persistent = (PersistentWorkflowModel)new PersistentModelWriter(saved).SaveToPersistentModel();
            persistent.Connections[0].Color = "not a colour";

            var loaded = Model(out _);
            loaded.RegisterBlockFactory(ToggleDesignTimeBlockFactory.Instance);
            new PersistentModelReader(loaded).LoadFromPersistentModel(persistent);

            Assert.Equal(3, loaded.FindBlockByBlockId(trigger.Id).GetPort(TimeTriggerBlock.Trigger).Connections.Count);
        }

        [Fact]
        public void TimeValuePairsSavedUnderAnotherCultureReadBack()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // Korean long times read "오후 8:30:00", which no invariant parse takes.
                CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
                var text = TimeValuePairArraySerializer.Instance.GetTextValue(new[] { new TimeValuePair { Time = new DateTime(2026, 1, 1, 20, 30, 0), Value = 0.5 } });

                Assert.True(TimeValuePairArraySerializer.Instance.ParseTextValue(text, true, null, out var values));
                Assert.Equal(new TimeSpan(20, 30, 0), values.Single().Time.TimeOfDay);
                Assert.Equal(0.5, values.Single().Value);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
