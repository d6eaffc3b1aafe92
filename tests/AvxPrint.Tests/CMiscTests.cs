/*
 * Checks CMisc's typing rules: a string value, even an empty one, counts as a string, and only
 * numeric values count as numbers.
 */
using MgCommon;
using Xunit;

namespace AvxPrint.Tests
{
    public class CMiscTests
    {
        // TableDefinition dispatches its commands on these rules.
        [Fact]
        public void TableArgumentsAreStringsOrNumbers()
        {
            Assert.True(CMisc.IsString(""));
            Assert.Equal("", CMisc.StrValue(""));
            Assert.True(CMisc.IsString("Cell"));
            Assert.Equal("Cell", CMisc.StrValue("Cell"));
            Assert.False(CMisc.IsNumeric(""));
            // A string of digits is still a string, not a number.
            Assert.False(CMisc.IsNumeric("12"));
            Assert.False(CMisc.IsString(12));
            Assert.True(CMisc.IsNumeric(12));
            Assert.Equal(12.0, CMisc.NumValue(12));
            Assert.True(CMisc.IsNumeric(2.5));
            Assert.Equal(2.5, CMisc.NumValue(2.5));
        }
    }
}
