using Torverex.Base.Data;
using Xunit;

namespace Torverex.Tests.Base
{
    /// <summary>
    /// Names with a separator, as layouts, groups and controller types use them ("Layout # 1").
    /// </summary>
    public class UniqueNameComponentTests
    {
        [Fact]
        public void A_Name_It_Composed_Splits_Back_Into_Its_Prefix_And_Index()
        {
            var names = new UniqueNameComponent("Layout", '#', true, true);

            // A saved name registered again keeps its form, and the next one counts on.
            Assert.Equal("Layout # 1", names.SuggestName("Layout # 1"));
            Assert.False(names.IsNameUnique("Layout # 1"));
            Assert.Equal("Layout # 2", names.SuggestName("Layout # 1"));
        }
    }
}
