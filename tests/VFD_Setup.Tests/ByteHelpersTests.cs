/*
 * Checks the text and byte helpers against fixed examples: numbers and code pages read from
 * labels, bracketed codes, hex to bytes and back, byte order of wide characters, list replies
 * turned into text, and value lists split and joined.
 */
using System.Linq;
using TextCodec;
using Xunit;

namespace VFD_Setup.Tests
{
    // The parsing and hex rules that reading and writing rest on.
    public class ByteHelpersTests
    {
        [Fact]
        public void NumbersAndCodePagesAreReadFromTheirTexts()
        {
            // ParseNumber reads the digits in a label, and a label with no digits, such as "Off",
            // gives 0.
            Assert.Equal(new[] { 7, 500, 0, 5 }, new[] { "COM7 USB", "P 500", "Off", "5 min" }.Select(ByteHelpers.ParseNumber));
            // ParseCodePage gives 0 for "Big5 (950)", and ParseCodePageLong on the next line gets
            // 950 from the same text.
            Assert.Equal(new[] { 850, 1252, 0 }, new[] { "PC850 Multilingual", "WPC1252", "Big5 (950)" }.Select(ByteHelpers.ParseCodePage));
            Assert.Equal(950, ByteHelpers.ParseCodePageLong("Big5 (950)"));
            Assert.Equal(new[] { "E1", "E2", "" }, new[] { ByteHelpers.GetFirstCode("MAX HP [E1][E2]"), ByteHelpers.GetSecondCode("MAX HP [E1][E2]"), ByteHelpers.GetFirstCode("CD220") });
        }

        [Fact]
        public void HexTurnsIntoBytesAndWideCharactersSwapTheirBytes()
        {
            Assert.Equal(new byte[] { 0x1D, 0x49, 0xA9, 0x00 }, ByteHelpers.ToBytes("1D49A900"));
            // Each group of four hex digits has its two bytes swapped, so 4100 becomes 0041 and
            // A1A1 stays as it is.
            Assert.Equal("0041A1A1", ByteHelpers.SwapHighLowBytes("4100A1A1"));
            Assert.Equal("1D49A900", ByteHelpers.BytesToText(new byte[] { 0x1D, 0x49, 0xA9, 0x00 }, true, 0));
        }

        [Fact]
        public void ListRepliesLoseTheirValueBytesAndShowControlBytesAsHex()
        {
            byte[] reply = { 0x31, 0x30, (byte)'A', 0x1A, 0x0D, 0x0A, 0x31, (byte)'B', 0x0D, 0x0A, 0x0B };
            // With mode 1, the expected text drops the leading 0x31 0x30 and the 0x31 after the
            // first line break, shows 0x1A as "1A", keeps CR LF, and has nothing for the closing
            // 0x0B.
            Assert.Equal("A1A\r\nB\r\n", ByteHelpers.BytesToText(reply, false, 1));
            // The empty entry between the two separators is not in the joined result.
            Assert.Equal("1|2", ByteHelpers.JoinValues("|", ByteHelpers.SplitValues("1||2", new[] { "|" })));
            Assert.Equal("", ByteHelpers.JoinValues("|", null));
        }
    }
}
