/*
 * Runs PostProcessorIni on a temporary Sample.ini and checks where the three metadata lines land
 * in the [PLAN_CONFIG] section. They are expected right after SET_DLOG_ON when a remnant cut
 * comment is present, and otherwise right under the section header. A missing section must throw.
 * xUnit builds a new instance for each test, so each test gets its own temp folder, which Dispose
 * deletes.
 */
using System;
using System.IO;
using Xunit;

namespace Fenvovan.LORRERIX.PostProcessor.Tests
{
    public class PostProcessorIniTests : IDisposable
    {
        /// <summary>
        /// The exact lines the converter is expected to insert, in this order.
        /// </summary>
        private static readonly string[] NewLines =
        {
            "; Machine Insight MetaDataHeader (MetaDataHeader version 4, program version 1.0)",
            "; 0 = off, 1 = header at program start, 2 = header and footer at program end",
            "SET_METADATA_HEADER=1",
        };

        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Writes the input as Sample.ini and reads back MI_Sample.ini, the output name used
        /// throughout these tests.
        /// </summary>
        private string[] Convert(params string[] lines)
        {
            var inFile = Path.Combine(_dir, "Sample.ini");
            var outFile = Path.Combine(_dir, "MI_Sample.ini");
            File.WriteAllLines(inFile, lines);
            new PostProcessorIni(inFile, outFile).Transform();
            return File.ReadAllLines(outFile);
        }

        [Fact]
        public void Transform_PutsTheNewLinesAfterSetDLogOnAndDropsWhatTheyReplace()
        {
            // The expected list keeps the sample's other comments and blank lines and leaves out
            // the lines the new ones replace.
            var output = Convert(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Sample.ini")));

            Assert.Equal(
                new[] { "[GENERAL]", "NAME=Sample", "", "[PLAN_CONFIG]", "SET_DLOG_ON=0", NewLines[0], NewLines[1], NewLines[2],
                        "; format for remnant cut", "REMNANT_FORMAT=1", "", "; kept comment", "", "SET_FEED=100" },
                output);
        }

        [Fact]
        public void Transform_WithoutRemnantCutComment_PutsTheNewLinesUnderTheHeader()
        {
            // There is no remnant cut comment, so the lines go under the header even though
            // SET_DLOG_ON is present, and the old SET_METADATA_HEADER=0 line stays.
            var output = Convert("[PLAN_CONFIG]", "SET_DLOG_ON=0", "", "", "SET_METADATA_HEADER=0");

            Assert.Equal(new[] { "[PLAN_CONFIG]", NewLines[0], NewLines[1], NewLines[2], "SET_DLOG_ON=0", "", "", "SET_METADATA_HEADER=0" }, output);
        }

        [Fact]
        public void Transform_WithRemnantCutCommentButNoSetDLogOn_KeepsEveryLine()
        {
            // The comment alone is not enough: without SET_DLOG_ON the lines fall back to the
            // header, and no input line is dropped.
            var output = Convert("[GENERAL]", "[PLAN_CONFIG]", "SET_FEED=100", "; format for remnant cut", "REMNANT_FORMAT=1");

            Assert.Equal(new[] { "[GENERAL]", "[PLAN_CONFIG]", NewLines[0], NewLines[1], NewLines[2], "SET_FEED=100", "; format for remnant cut", "REMNANT_FORMAT=1" }, output);
        }

        [Fact]
        public void Transform_WithoutPlanConfig_Throws()
        {
            // Assert.Throws requires the exact type Exception, not a subclass.
            var ex = Assert.Throws<Exception>(() => Convert("[GENERAL]", "SET_DLOG_ON=0"));

            Assert.Equal("[PLAN_CONFIG] section does not exist", ex.Message);
        }
    }
}
