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
    }
}
