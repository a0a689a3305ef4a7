/*
 * Tests for two host-side jobs: routing the library's trace, error and exception lines to the
 * registered external-function host, and reading an SRT subtitle file that has no byte order mark.
 * Each test instance saves the registered host when it is constructed, and Dispose puts it back,
 * so a RecordingHost never stays registered. RecordingHost collects the lines the library sends so
 * the test can compare the prefixes added to each kind of line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using SelleVan.Stubs.Host;
using SelleVan.Utilities;
using SelleVan.Utilities.ExternalFunction;
using Xunit;

namespace SelleVan.Editing.Tests
{
    /// <summary>
    /// The jobs the host's session (example/) joins that no other test runs. The host is process-wide,
    /// so these run in the licence tests' collection.
    /// </summary>
    [Collection("Licence")]
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this is the host registered just before
        /// that test.
        /// </summary>
        private readonly IExternalFunctionManager _previousHost = Router.ExternalFunctionManager;

        public void Dispose()
        {
            Router.ExternalFunctionManager = _previousHost;
        }

        /// <summary>A host that keeps the lines the library sends to it.</summary>
        private sealed class RecordingHost : HostExternalFunctionManager, IExternalFunctionManager
        {
            public readonly StringBuilder Lines = new StringBuilder();

            public new void Trace(string text)
            {
                // The test reads Lines under the same lock.
                lock (Lines)
                {
                    Lines.AppendLine(text);
                }
            }
        }

        [Fact]
        public void LibraryLogLinesGoToTheRegisteredHostMarkedAsEditingLines()
        {
            var host = new RecordingHost();
            Router.ExternalFunctionManager = host;
            string id = Guid.NewGuid().ToString();

            NVTrace.TraceOutput("Saved {0}", id);
            NVTrace.ErrorOutput("Failed {0}", id);
            NVTrace.ExceptionOutput(new InvalidOperationException("Broken " + id, new IOException("Disk " + id)));

            string[] lines;
            lock (host.Lines)
            {
                // Only lines with this test's id are kept, so other output sent to the host can't
                // change the comparison.
                lines = host.Lines.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None).Where(l => l.Contains(id)).ToArray();
            }
            Assert.Equal(new[]
            {
                "[Editing] Saved " + id,
                "[Editing][ERROR] Failed " + id,
                "[Editing][ERROR] Broken " + id,
                "[Editing][ERROR][INNEREXCEPTION] Disk " + id
            }, lines);
        }

        [Fact]
        public void SubtitleFileWithoutByteOrderMarkInAChineseCodePageIsReadThroughTheFallback()
        {
            string path = Path.GetTempFileName();
            try
            {
                // GetBytes writes no byte order mark, so the parser can't detect the encoding and
                // must reach the text through its fallback.
                File.WriteAllBytes(path, Encoding.GetEncoding(54936).GetBytes("1\r\n00:00:01,000 --> 00:00:02,500\r\n字幕\r\n"));

                SrtSubtitleEntry entry = Assert.Single(SrtSubtitleParser.ParseFile(path));
                Assert.Equal("字幕", entry.Text);
                Assert.Equal(TimeSpan.FromMilliseconds(1000), entry.StartTime);
                Assert.Equal(TimeSpan.FromMilliseconds(2500), entry.EndTime);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
