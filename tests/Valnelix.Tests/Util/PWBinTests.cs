using System;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Util
{
    public class PWBinTests
    {
        [Fact]
        public void HexConversionsRoundTripAndRefuseOtherText()
        {
            // One byte per character: "PWFP" gives 0x50 0x57 0x46 0x50.
            Assert.Equal(new byte[] { 0x50, 0x57, 0x46, 0x50 }, PWBin.StrToByteArray("PWFP"));
            // Sixteen hex digits round-trip, upper case and zero-padded.
            Assert.Equal("000D6F0001234567", PWBin.UInt64ToHexString(PWBin.HexStringToUInt64("000D6F0001234567")));
            Assert.Equal("87654321", PWBin.UInt32ToHexString(0x87654321));
            Assert.True(PWBin.IsHex("0aF9"));
            // A "0x" prefix is not hex, and neither is the empty string.
            Assert.False(PWBin.IsHex("0x12"));
            Assert.False(PWBin.IsHex(""));
        }

        [Fact]
        public void TimestampIsUnixSecondsInHex()
        {
            // 0x50415000 = 1346457600 seconds since 1970, which is 2012-09-01 00:00 UTC.
            Assert.Equal(new DateTime(2012, 9, 1, 0, 0, 0, DateTimeKind.Utc), PWBin.HexStringToTimeStampDateTime("50415000").Value);
            // Text that is not hex gives null instead of throwing.
            Assert.Null(PWBin.HexStringToTimeStampDateTime("nohex"));
        }

        [Fact]
        public void HexTextIsDecodedOtherTextKept()
        {
            // Hex text is decoded byte by byte: 4B 32 30 31 gives "K201". Text with non-hex
            // characters comes back unchanged.
            Assert.Equal("K201", PWBin.CheckHexStringToString("4B323031"));
            Assert.Equal("G12-34", PWBin.CheckHexStringToString("G12-34"));
        }

        [Fact]
        public void Md5IsUpperCaseHexOfUtf8()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", PWBin.MD5("abc"));
            Assert.Equal("cba", PWBin.Reverse("abc"));
        }
    }
}
