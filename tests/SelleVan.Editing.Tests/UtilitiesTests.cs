using System;
using SelleVan.Editing;
using Xunit;

namespace SelleVan.Editing.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void SrtContentIsParsedIntoTimedEntriesWithoutMarkup()
        {
            var entries = SrtSubtitleParser.ParseContent(
                "1\r\n00:00:01,500 --> 00:00:03,000\r\n<i>Hello</i>\r\nworld\r\n\r\n2\r\n00:01:02.250 --> 00:01:04,000\r\n{\\an8}Bye\r\n");

            Assert.Equal(2, entries.Count);
            Assert.Equal(TimeSpan.FromMilliseconds(1500), entries[0].StartTime);
            Assert.Equal(TimeSpan.FromSeconds(3), entries[0].EndTime);
            Assert.Equal("Hello" + Environment.NewLine + "world", entries[0].Text);
            Assert.Equal(TimeSpan.FromMilliseconds(62250), entries[1].StartTime);
            Assert.Equal("Bye", entries[1].Text);
            Assert.Throws<FormatException>(() => SrtSubtitleParser.ParseContent("no timecode here"));
        }
    }
}
