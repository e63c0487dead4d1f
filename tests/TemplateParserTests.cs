/*
 * Fixed gauge text is fed into TemplateParser to check how its lines fall into the header,
 * measurement and statistics blocks, and how its helpers judge numbers, offsets and limits. Each
 * test builds its own parser, and the culture test swaps the current culture and puts it back in
 * finally.
 */
using System.Globalization;
using elrodor.Parsers;
using Xunit;

namespace elrodor.Tests
{
    public class TemplateParserTests
    {
        /// <summary>
        /// The report mixes "\r\n", "\n" and a lone "\r" line endings, a blank line and an
        /// indented, tab-separated line, so one parse checks splitting, trimming and skipping empty
        /// lines together.
        /// </summary>
        private const string Report =
            "Part SHAFT-12\r\n" +
            "Offset 0.020 mm\r\n" +
            "Limits 11.950 12.050 mm\r\n" +
            "\r\n" +
            "1 12.001 mm\n" +
            "  2\t12.063  mm HIGH\r" +
            "3 11.990 mm\r\n" +
            "Mean 12.018 mm\r\n" +
            "Max 12.063 mm\r\n";

        [Fact]
        public void ReportSplitsIntoHeaderDataAndStatistics()
        {
            TemplateParser parser = new TemplateParser(Report);

            Assert.Equal(new[] { "Part SHAFT-12", "Offset 0.020 mm", "Limits 11.950 12.050 mm" },
                         parser.GetContentPlaceholderHeader());
            // Only the ends of a line are trimmed, so the inner tab and double space of the second
            // line stay.
            Assert.Equal(new[] { "1 12.001 mm", "2\t12.063  mm HIGH", "3 11.990 mm" },
                         parser.GetContentPlaceholderData());
            Assert.Equal(new[] { "Mean 12.018 mm", "Max 12.063 mm" }, parser.GetContentPlaceholderStatistics());
            Assert.False(parser.IsMeasurementsEmpty());
            Assert.Equal(new[] { "2", "12.063", "mm", "HIGH" }, parser.SplitByEmptySpace("2\t12.063  mm HIGH"));
        }

        [Fact]
        public void WithoutMeasurementsAllLinesAreHeader()
        {
            // "1.5" holds a dot, so it is not all digits; no line counts as a measurement and
            // every line stays in the header.
            TemplateParser parser = new TemplateParser("Part SHAFT-12\r\n1.5 mm\r\nMean 12.018 mm\r\n");

            Assert.True(parser.IsMeasurementsEmpty());
            Assert.Equal(new[] { "Part SHAFT-12", "1.5 mm", "Mean 12.018 mm" }, parser.GetContentPlaceholderHeader());
            Assert.Empty(parser.GetContentPlaceholderData());
            Assert.Empty(parser.GetContentPlaceholderStatistics());
            // Empty input splits into one empty line, which is skipped.
            Assert.True(new TemplateParser("").IsMeasurementsEmpty());
        }

        [Fact]
        public void NumbersAreReadWithTheInvariantCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // es-ES reads a comma as the decimal separator, so accepting "12.5" and rejecting
            // "12,5" shows the invariant culture is used.
            CultureInfo.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                TemplateParser parser = new TemplateParser("");

                Assert.True(parser.IsANumber("12.5"));
                Assert.True(parser.IsANumber("-0.020"));
                Assert.True(parser.IsANumber("+3"));
                Assert.False(parser.IsANumber("12,5"));
                Assert.False(parser.IsANumber("mm"));
                Assert.False(parser.IsANumber(""));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OffsetAndLimitsLines()
        {
            TemplateParser parser = new TemplateParser(Report);
            // "Limits" passes because the header check only needs the line to start with "Limit",
            // ignoring case.
            Assert.True(parser.HasLimits());
            Assert.True(parser.IsOffset("Offset 0.020 mm"));
            Assert.True(parser.IsOffset("OFFSET: -0.1"));
            Assert.False(parser.IsOffset("1 12.001 mm"));

            Assert.False(new TemplateParser("Part SHAFT-12\n1 12.001 mm\n").HasLimits());
            // Only a header line gives limits.
            Assert.False(new TemplateParser("1 12.001 mm\nLimits 11.950 12.050 mm\n").HasLimits());
        }
    }
}
