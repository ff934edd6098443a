using AlleLio.PTStrings;
using Xunit;

namespace Security.Tests
{
    public class PTStringsTests
    {
        [Fact]
        public void StringIdReturnsItsText()
        {
            var strings = new CPTStrings();
            Assert.Equal("Next", strings.GetStringEx(enCommonStrings.IDS_PTW_NEXT.ToString(), "en-US"));
        }

        [Fact]
        public void EveryStringIdHasAText()
        {
            var strings = new CPTStrings();
            foreach (string id in System.Enum.GetNames(typeof(enCommonStrings)))
                Assert.DoesNotContain("<<<String for", strings.GetString(id));
        }
    }
}
