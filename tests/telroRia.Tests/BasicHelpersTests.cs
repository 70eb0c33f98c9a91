/*
 * Checks that InStr and InStrRev count from 1, that Mid and Right stop at the end of the text
 * instead of failing, and that IsNumeric(null) is false.
 */
using MigrationSupport;
using Xunit;

namespace telroRia.Tests
{
    public class BasicHelpersTests
    {
        [Fact]
        public void StringHelpersTakeBasicDefaultsAndClampToTheText()
        {
            Assert.Equal(2, "abc".InStr("b"));
            Assert.Equal(4, "abcb".InStrRev("b"));
            Assert.Equal("lb/in in kg/m", "100 lb/in in kg/m".Mid(5));
            Assert.Equal("cdef", "abcdef".Mid(3, 10));
            Assert.Equal("ef", "ef".Right(5));
            Assert.False(Utils.IsNumeric(null));
        }
    }
}
