using SympholightCore.ActionPad;
using Torverex.Content.Model;
using Xunit;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// The property lookups that ActionPad panels make through the core's ActionPadLibrary.
    /// </summary>
    public class ActionPadLibraryTests
    {
        [Fact]
        public void Player_Position_Of_An_Unknown_Sequence_Is_Empty()
        {
            var library = new ActionPadLibrary(new DesignTimeContent("Show"), new RuntimeContent(), null);
            string playerPosition = Sequence.PropertyPlayerPosition.DisplayName;

            Assert.Equal("", library.GetPropertyValue("No such sequence", playerPosition));
        }
    }
}
