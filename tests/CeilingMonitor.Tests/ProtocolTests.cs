/*
 * Tests for the ratemeter line protocols: the CRC-16 routine and its frame check, the fixed-width
 * hex enhanced format and the space-separated simple format. Frames are built here as a ratemeter
 * sends them, with the body's CRC in four hex digits, so each test gets a valid frame unless it
 * changes one part.
 */
using System;
using System.Globalization;
using System.Linq;
using IxnoLio;
using Xunit;

namespace CeilingMonitor.Tests
{
    public class RatemeterStringCRCTests
    {
        // "123456789" is the standard check string of this CRC (reflected 0xA001, start 0).
        [Fact]
        public void CheckStringGivesKnownCrc()
        {
            Assert.Equal(0xBB3D, RatemeterStringCRC.StringBoxCRC16String("123456789"));
        }

        [Fact]
        public void IscrcOKAcceptsOnlyAnIntactFrame()
        {
            // An intact frame is body, ", ", four hex CRC digits and '\r'; a changed body digit, a
            // changed CRC digit, a non-hex CRC, an empty body and null all fail.
            Assert.True(RatemeterStringCRC.IscrcOK("123456789, BB3D\r"));
            Assert.False(RatemeterStringCRC.IscrcOK("123456780, BB3D\r"));
            Assert.False(RatemeterStringCRC.IscrcOK("123456789, BB3E\r"));
            Assert.False(RatemeterStringCRC.IscrcOK("123456789, ZZZZ\r"));
            Assert.False(RatemeterStringCRC.IscrcOK(", BB3D\r"));
            Assert.False(RatemeterStringCRC.IscrcOK(null));
        }
    }

    public class PelnerenEnhancedProtocolParserTests
    {
        /// <summary>
        /// Widths of the 44 fields in order; they sum to 155, the body length of an enhanced frame.
        /// </summary>
        static readonly int[] Widths = { 1, 1, 2, 4, 1, 1, 1, 2, 2, 2, 2, 2, 2, 4, 8, 8, 2, 2, 2, 8, 8, 2, 2, 2, 8, 8, 2, 2, 2, 8, 8, 2, 2, 2, 8, 8, 2, 2, 2, 4, 4, 4, 4, 2 };

        static uint F(float value)
        {
            // Floats travel as the hex of their IEEE 754 bits, filling an 8-character field.
            return BitConverter.SingleToUInt32Bits(value);
        }

        /// <summary>
        /// The 155 field characters, every field 0 but those given as (index, value).
        /// </summary>
        internal static string Fields(params (int index, uint value)[] values)
        {
            uint[] fields = new uint[Widths.Length];
            foreach (var v in values)
                fields[v.index] = v.value;
            // Upper-case hex zero-padded to the field width; a value wider than its field would
            // lengthen the body, not be cut.
            return string.Concat(fields.Select((value, n) => value.ToString("X" + Widths[n])));
        }

        /// <summary>
        /// A line as a ratemeter sends it, without its '\n'.
        /// </summary>
        internal static string Frame(string fields)
        {
            // 155 body characters + 2 for ", " + 4 CRC digits + 1 for '\r' = 162.
            return fields + ", " + RatemeterStringCRC.StringBoxCRC16String(fields).ToString("X4") + "\r";
        }

        static PelnerenEnhancedProtocolParser Parse(string frame)
        {
            PelnerenEnhancedProtocolParser parser = new PelnerenEnhancedProtocolParser();
            parser.ReceivedString = frame;
            return parser;
        }

        [Fact]
        public void ValidFrameGivesItsValues()
        {
            // Index 3 is the serial (0x0101 = 257) and 4 the mode (1 gives AlphaBeta); 14, 15, 20
            // and 25 hold true gross, gross, alpha and beta counts, 30 battery millivolts and 35
            // high voltage.
            string frame = Frame(Fields((3, 0x0101), (4, 1), (8, 0x08), (9, 0x05), (10, 0x10), (12, 0x12),
                (14, F(250.5f)), (15, F(243.25f)), (18, 1), (20, F(12.5f)), (23, 0), (25, F(7f)), (28, 4),
                (30, F(6500f)), (35, F(800f))));
            Assert.Equal(162, frame.Length);

            PelnerenEnhancedProtocolParser parser = Parse(frame);

            Assert.True(parser.IsValid);
            Assert.Equal(257u, parser.UnitSerialNumber);
            Assert.Equal(ModeSpecifier.AlphaBeta, parser.ResponseMode);
            Assert.Equal(250.5f, parser.TrueGrossCount);
            Assert.Equal(243.25f, parser.GrossCount);
            Assert.Equal("CPM", parser.GrossUnitString);
            Assert.Equal(12.5f, parser.AlphaCount);
            Assert.Equal("CPS", parser.AlphaUnitString);
            Assert.Equal(7f, parser.BetaCount);
            Assert.Equal(string.Empty, parser.BetaUnitString);
            Assert.Equal("800", parser.HighVoltageString);
            Assert.Equal("6500", parser.BatterymilliVoltageString);
            Assert.True(parser.IsDeadtimeCorrected);
            Assert.True(parser.NVRFault);
            Assert.False(parser.HighVoltageFault);
            Assert.True(parser.BatteryFault);
            Assert.True(parser.Overrange_Gross);
            Assert.False(parser.Overrange_Alpha);
            Assert.True(parser.Alarm_AnyAlphaBetaGrossAlarm);
            Assert.True(parser.Alarm_Gross);
            Assert.False(parser.Alarm_Beta);
        }

        [Fact]
        public void WrongLengthOrBadCrcIsInvalid()
        {
            string frame = Frame(Fields((3, 1)));

            // Dropping the first character makes the frame one short; replacing its '0' with '1'
            // keeps the length but breaks the CRC.
            Assert.False(Parse(frame.Substring(1)).IsValid);
            Assert.False(Parse("1" + frame.Substring(1)).IsValid);
        }

        [Fact]
        public void NonHexFieldIsInvalid()
        {
            string fields = Fields((3, 1));
            // The CRC is computed over the bad body, so only the non-hex 'G' can make it invalid.
            Assert.False(Parse(Frame("G" + fields.Substring(1))).IsValid);
        }

        [Theory]
        [InlineData(3u)]
        [InlineData(5u)]
        public void UndefinedOrUnknownModeIsInvalid(uint mode)
        {
            Assert.False(Parse(Frame(Fields((3, 1), (4, mode)))).IsValid);
        }

        [Fact]
        public void NaNCountIsInvalid()
        {
            // Index 15, the gross count, gets a NaN bit pattern, which must fail even with a
            // correct CRC.
            Assert.False(Parse(Frame(Fields((3, 1), (15, 0x7FC00000)))).IsValid);
        }
    }

    public class PelnerenSimpleProtocolParserTests
    {
        static PelnerenSimpleProtocolParser Parse(string body)
        {
            PelnerenSimpleProtocolParser parser = new PelnerenSimpleProtocolParser();
            // Simple frames end with two spaces, the body's CRC in four hex digits and '#', not
            // the enhanced ", " and '\r'.
            parser.ReceivedString = body + "  " + RatemeterStringCRC.StringBoxCRC16String(body).ToString("X4") + "#";
            return parser;
        }

        [Fact]
        public void RatemeterReplyGivesItsValues()
        {
            // The serial is hex (0101 = 257); high voltage and battery carry V and mV suffixes;
            // each '|' group gives a channel letter, value and unit.
            PelnerenSimpleProtocolParser parser = Parse("RM 0101 1 800V 6500mV |G 243 CPS");

            Assert.True(parser.IsValid);
            Assert.Equal(ModeSpecifier.Ratemeter, parser.ResponseMode);
            Assert.Equal(257, parser.UnitSerialNumber);
            Assert.Equal(800, parser.HighVoltage);
            Assert.Equal(6500, parser.BatteryVoltage);
            Assert.Equal(243, parser.GrossCount);
            Assert.Equal("CPS", parser.GrossUnitString);
            Assert.False(parser.GrossOverrange);
        }

        [Fact]
        public void AlphaBetaReplyGivesItsValues()
        {
            PelnerenSimpleProtocolParser parser = Parse("AB 0102 1 750V 6400mV |G 1102 CPS |A 450 CPS |B Overrange CPM");

            Assert.True(parser.IsValid);
            Assert.Equal(ModeSpecifier.AlphaBeta, parser.ResponseMode);
            Assert.Equal(258, parser.UnitSerialNumber);
            Assert.Equal(1102, parser.GrossCount);
            Assert.Equal(450, parser.AlphaCount);
            Assert.Equal("CPS", parser.AlphaUnitString);
            // "Overrange" in place of a value sets the channel's overrange flag and is kept as its
            // count string.
            Assert.True(parser.BetaOverrange);
            Assert.Equal("Overrange", parser.BetaCountString);
            Assert.Equal("CPM", parser.BetaUnitString);
        }

        [Fact]
        public void DoseRateReplyGivesItsValues()
        {
            PelnerenSimpleProtocolParser parser = Parse("DR 0101 1 800V 6500mV |D 4563 nSv/h");

            Assert.True(parser.IsValid);
            Assert.Equal(ModeSpecifier.DoseRate, parser.ResponseMode);
            Assert.Equal(4563, parser.DoseRate);
            Assert.Equal("nSv/h", parser.DoseRateUnitString);
        }

        [Fact]
        public void FractionalValueIsReadWithADotUnderAnyCulture()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            // de-DE reads '.' as a group separator, so 45.63 comes out right only if the parser
            // does not use the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(45.63, Parse("DR 0101 1 800V 6500mV |D 45.63 nSv/h").DoseRate);
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        /// <summary>
        /// Each body breaks one rule: an extra token, a channel the RM mode lacks, an unknown unit,
        /// a misspelled dose unit, an unknown mode code.
        /// </summary>
        [Theory]
        [InlineData("RM 0101 1 800V 6500mV |G 243 CPS 1")]
        [InlineData("RM 0101 1 800V 6500mV |A 243 CPS")]
        [InlineData("RM 0101 1 800V 6500mV |G 243 CPH")]
        [InlineData("DR 0101 1 800V 6500mV |D 4563 nS/h")]
        [InlineData("XX 0101 1 800V 6500mV |G 243 CPS")]
        public void MalformedReplyIsInvalid(string body)
        {
            Assert.False(Parse(body).IsValid);
        }
    }
}
