/*
 * Drives Presenter through a ViewModel and a do-nothing view, converting a temp source folder and
 * checking both the output files and the log lines. Run starts RunTransformCommand and blocks
 * until IsStartEnabled turns true again, which serves as the end-of-run signal. Meanwhile it
 * records every value Log takes. The tests cover a full run with nested folders, a missing source
 * folder, a folder with nothing to convert, and a mix of good and unconvertible files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Fenvovan.LORRERIX.PostProcessor.Tests
{
    public class PresenterTests : IDisposable
    {
        /// <summary>
        /// Stands for the WPF window, which cannot run here.
        /// </summary>
        private class TestView : IView
        {
            public void ClearLog()
            {
            }
        }

        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private string Source(string relative, string text = "<Part/>")
        {
            var file = Path.Combine(_dir, "in", relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, text);
            return file;
        }

        private static List<string> Run(string path, string outPath)
        {
            // The handler is attached before Path, OutPath and the command are set, so no log
            // change or end signal is missed.
            var viewModel = new ViewModel();
            var presenter = new Presenter(new TestView(), viewModel);
            presenter.OnLoad();
            var log = new List<string>();
            var done = new ManualResetEventSlim();
            viewModel.PropertyChanged += (sender, args) =>
            {
                // Each change records the whole current Log value, so a single log line arrives as
                // one entry.
                if (args.PropertyName == nameof(ViewModel.Log)) log.Add(viewModel.Log);
                if (args.PropertyName == nameof(ViewModel.IsStartEnabled) && viewModel.IsStartEnabled) done.Set();
            };
            viewModel.Path = path;
            viewModel.OutPath = outPath;

            viewModel.RunTransformCommand.Execute(null);

            // If the run hangs, the test fails after one minute instead of blocking forever.
            Assert.True(done.Wait(TimeSpan.FromMinutes(1)));
            return log;
        }

        private static IEnumerable<string> Lines(List<string> log, string prefix) => log.Where(x => x.StartsWith(prefix));

        [Fact]
        public void Run_ConvertsTheSourceFolderIntoTheOutputFolder()
        {
            // The test assembly serves as the DLL next to Machine.ini, so the copy can be compared
            // byte for byte.
            var testDll = typeof(PresenterTests).Assembly.Location;
            // PP.xsl and its Settings file are expected to be copied unchanged under the same
            // names.
            Source("PP.xsl", "pp");
            Source("PP.xsl.Settings", "settings");
            Source("Sample.xsl", PostProcessorXslTests.Sample);
            Source("Sample.xsl.xml", "<Sample/>");
            Source("Machine.ini", "[PLAN_CONFIG]\nSET_DLOG_ON=0\n");
            File.Copy(testDll, Path.Combine(_dir, "in", "Machine.dll"));
            Source(Path.Combine("sub", "deep", "Nested.xsl"), PostProcessorXslTests.Sample);
            Source(Path.Combine("sub", "deep", "Nested.xsl.xml"), "<Nested/>");
            var outDir = Path.Combine(_dir, "out");

            var log = Run(Path.Combine(_dir, "in"), outDir);

            Assert.Equal("pp", File.ReadAllText(Path.Combine(outDir, "PP.xsl")));
            Assert.Equal("settings", File.ReadAllText(Path.Combine(outDir, "PP.xsl.Settings")));
            Assert.Contains("TemplateMetaInformation", File.ReadAllText(Path.Combine(outDir, "MI_Sample.xsl")));
            Assert.Equal("<Sample/>", File.ReadAllText(Path.Combine(outDir, "MI_Sample.xsl.xml")));
            Assert.Contains("SET_METADATA_HEADER=1", File.ReadAllText(Path.Combine(outDir, "MI_Machine.ini")));
            Assert.Equal(File.ReadAllBytes(testDll), File.ReadAllBytes(Path.Combine(outDir, "MI_Machine.dll")));
            Assert.Contains("TemplateMetaInformation", File.ReadAllText(Path.Combine(outDir, "sub", "deep", "MI_Nested.xsl")));
            Assert.Equal("<Nested/>", File.ReadAllText(Path.Combine(outDir, "sub", "deep", "MI_Nested.xsl.xml")));
            // The four top-level files are MI_Sample.xsl, MI_Sample.xsl.xml, MI_Machine.ini and
            // MI_Machine.dll. The nested ones stay under sub/deep.
            Assert.Equal(4, Directory.GetFiles(outDir, "MI_*", SearchOption.TopDirectoryOnly).Length);

            Assert.Empty(Lines(log, "[ERROR]:"));
            Assert.Equal(new[] { "[WARNING]: Destination folder does not exist. Creating one...", $"[WARNING]: Created destination folder {outDir}" }, Lines(log, "[WARNING]:"));
            Assert.StartsWith("[INFO]: Conversion started", log[0]);
            // The count of three matches the three converted documents: Sample.xsl, Machine.ini
            // and Nested.xsl.
            Assert.Equal(3, Lines(log, "[INFO]: Procession document").Count());
            Assert.Equal("[INFO]: All documents have been processed", log[log.Count - 2]);
            Assert.StartsWith("[INFO]: Conversion ended", log[log.Count - 1]);
        }

        [Fact]
        public void Run_WithAMissingSourceFolder_LogsOneError()
        {
            // With an empty OutPath, the run stops on the missing source folder with exactly one
            // error.
            var log = Run(Path.Combine(_dir, "missing"), "");

            Assert.Equal(new[] { $"[ERROR]: Source directory {Path.Combine(_dir, "missing")} does not exist" }, Lines(log, "[ERROR]:"));
        }

        [Fact]
        public void Run_WithNothingToConvert_Warns()
        {
            Source("notes.txt");

            var log = Run(Path.Combine(_dir, "in"), "");

            Assert.Equal(new[] { "[WARNING]: No .xsl/.ini files have been found in the source folder", "[WARNING]: Stopping the application" }, Lines(log, "[WARNING]:"));
            Assert.Empty(Lines(log, "[ERROR]:"));
        }

        [Fact]
        public void Run_ReportsFilesThatCannotBeConvertedAndConvertsTheOthers()
        {
            var ini = "[PLAN_CONFIG]\nSET_DLOG_ON=0\n";
            var noDll = Source("NoDll.ini", ini);
            Source("Old.ini", ini);
            // The Antlr runtime assembly stands next to Old.ini as its DLL. It is expected to be
            // logged as too low, and Old.ini is not converted.
            File.Copy(typeof(Antlr4.Runtime.Lexer).Assembly.Location, Path.Combine(_dir, "in", "Old.dll"));
            var noXml = Source("NoXml.xsl", PostProcessorXslTests.Sample);
            Source("Good.xsl", PostProcessorXslTests.Sample);
            Source("Good.xsl.xml");
            // A file already named MI_ must not be converted again into MI_MI_Earlier.xsl.
            Source("MI_Earlier.xsl", PostProcessorXslTests.Sample);
            Source("MI_Earlier.xsl.xml");

            var log = Run(Path.Combine(_dir, "in"), "");

            // The order of these error lines is part of what is asserted.
            Assert.Equal(
                new[]
                {
                    $"[ERROR]: Error processing file {noXml}",
                    "[ERROR]: Xml part of xml/xsl pair does not exist",
                    $"[ERROR]: Expecting DLL file {Path.ChangeExtension(noDll, ".dll")}, but the file does not exist",
                },
                Lines(log, "[ERROR]:"));
            Assert.Contains(Lines(log, "[WARNING]:"), x => x.Contains("Old.dll too low"));
            // With an empty OutPath, output is written into the source folder itself.
            Assert.True(File.Exists(Path.Combine(_dir, "in", "MI_Good.xsl")));
            Assert.False(File.Exists(Path.Combine(_dir, "in", "MI_Old.ini")));
            Assert.False(File.Exists(Path.Combine(_dir, "in", "MI_MI_Earlier.xsl")));
        }
    }
}
