using System.Linq;
using SympholightCore.Workflow.Blocks.Dali.Engine;
using SympholightCore.Workflow.Blocks.Dali.Model;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The scene setups of the DALI group block: their formulas and how the block stores them; stored
    /// DALI block values and the group block's command queue.
    /// </summary>
    public sealed class BlocksDaliTests
    {
        [Fact]
        public void OnlyEnabledValidSceneFormulasGiveTheBlockItsVariablesAndAStoredListHasSixteenScenes()
        {
            var setups = new DaliSceneSetupList
            {
                new DaliSceneSetup("0", "Day", true, "x1*0.5+x2", 1.0, default(DaliTargetValueControlMode)),
                new DaliSceneSetup("1", "Night", false, "x3", 1.0, default(DaliTargetValueControlMode)),
                new DaliSceneSetup("2", "Broken", true, "x4)(", 1.0, default(DaliTargetValueControlMode))
            };

            var variables = DaliSceneSetupList.ValidateFormulasAndExtractVariables(setups);

            Assert.Equal(new[] { "x1", "x2" }, variables.OrderBy(v => v));
            Assert.True(setups[2].HasFormulaError);
            Assert.False(setups[0].HasFormulaError);

            // Stored and read back as the block's property does: padded to the 16 DALI scenes.
            var loaded = new DaliSceneSetupList(setups.Serialize());
            Assert.Equal(16, loaded.Count);
            Assert.Equal("Day", loaded[0].DisplayName);
            Assert.Equal("x1*0.5+x2", loaded[0].Formula);
            Assert.False(loaded[1].Enabled);
            Assert.Equal(DaliSceneSetup.DefaultSceneName + " 15", loaded[15].DisplayName);
        }

        [Fact]
        public void StoredDaliValuesReadBackWhole()
        {
            // A device name with a colon, and an empty stored scene list, as a show may hold them.
            var device = new DaliDevice(System.Guid.NewGuid(), "Hall: left");
            var loaded = new DaliDevice(device.Serialize());
            Assert.Equal(device.ID, loaded.ID);
            Assert.Equal("Hall: left", loaded.Name);

            var scenes = new DaliSceneSetupList(string.Empty);
            Assert.Equal(16, scenes.Count);
            Assert.Equal(DaliSceneSetup.DefaultSceneName + " 15", scenes[15].DisplayName);
        }

        [Fact]
        public void GroupCommandQueueCompressesOnlyWhenAsked()
        {
            var queue = new DaliGroupBlockActions();
            queue.Enqueue(DaliGroupBlockActionType.Ignore, null);
            queue.Enqueue(DaliGroupBlockActionType.ColorHsl, null);
            queue.Enqueue(DaliGroupBlockActionType.ColorHsl, null);
            Assert.Equal(3, queue.Count);

            queue.CompressListByActionType = true;
            queue.Enqueue(DaliGroupBlockActionType.Ignore, null);
            queue.Enqueue(DaliGroupBlockActionType.ColorHsl, null);
            Assert.Equal(2, queue.Count);
            Assert.Equal(DaliGroupBlockActionType.Ignore, queue.Dequeue().ActionType);
            Assert.Equal(DaliGroupBlockActionType.ColorHsl, queue.Dequeue().ActionType);
        }
    }
}
