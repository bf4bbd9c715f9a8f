using System.Linq;
using SympholightCore.Workflow.Blocks.Dali.Model;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The scene setups of the DALI group block: their formulas and how the block stores them.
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
    }
}
