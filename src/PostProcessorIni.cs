/*
 * Rewrites an INI file by inserting a fixed block of lines, loaded from an embedded resource, into
 * its [PLAN_CONFIG] section and writing the result to a second file. Transform first scans for the
 * section header, then for a SET_DLOG_ON line and a remnant-cut comment after it. If either of the
 * last two is missing, the block goes straight under the header. Otherwise everything between the
 * SET_DLOG_ON line and the comment is replaced by the block, and later settings whose keys the
 * block defines are dropped together with the comments just above them. The input file is only
 * read.
 */
using Fenvovan.LORRERIX.PostProcessor.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenvovan.LORRERIX.PostProcessor
{
    public class PostProcessorIni : IPostProcessor
    {
        public string InputFile { get; }
        public string OutFile { get; }

        /// <summary>
        /// The optional leading semicolon means a commented-out SET_DLOG_ON line also counts.
        /// </summary>
        private static readonly Regex RegexDLog = new Regex(
            @"^[;]?\s*SET_DLOG_ON=\d+\s*$",
            RegexOptions.Compiled);

        /// <summary>
        /// This is matched against untrimmed lines, so the semicolon must be the first character of
        /// the line.
        /// </summary>
        private static readonly Regex RegexFormatCut = new Regex(
            @"^[;]\s*format for remnant cut\s*",
            RegexOptions.Compiled);

        private static readonly Regex RegexSectionStart = new Regex(
            @"^\s*\[.+\].*",
            RegexOptions.Compiled);

        /// <summary>
        /// Each resource line is trimmed, which also drops a trailing carriage return;
        /// whitespace-only lines survive as empty strings because the split removes only truly
        /// empty entries.
        /// </summary>
        private static List<string> LinesToAdd { get; } = Properties.Resources.Ini_File_Replacement.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
        /// <summary>
        /// A key is the text before the first equals sign of a non-comment line, so "MODE=2" gives
        /// "MODE"; blank lines give no key.
        /// </summary>
        private static List<string> KeysAdded { get; } = LinesToAdd.Where(x => !x.Trim().StartsWith(";")).Select(x => x.Split('=').First()).Where(x => x.Trim().Length > 0).ToList();

        /// <summary>
        /// Sentinel for lines to drop; a remnant line that is literally this text is dropped as
        /// well.
        /// </summary>
        private const string DELETE_MARKER = "!DELETE";

        public PostProcessorIni(string inputFile, string outFile)
        {
            InputFile = inputFile;
            OutFile = outFile;
        }

        public void Transform()
        {
            var text = File.ReadAllLines(InputFile);
            var fileLines = new List<string>(text);
            var iPlanConfigIndex = -1;
            var iDLogOnIndex = -1;
            var formatRemnantIndex = -1;

            var i = 0;
            foreach (var line in fileLines)
            {
                // The header comparison is exact and case-sensitive after trimming, and a later
                // [PLAN_CONFIG] line would move the insertion point.
                if (line.Trim().Equals("[PLAN_CONFIG]"))
                {
                    // Holds the index just after the header, which is where the block is inserted
                    // in the fallback path.
                    iPlanConfigIndex = i + 1;
                }
                else if (iPlanConfigIndex != -1 && RegexDLog.IsMatch(line))
                {
                    iDLogOnIndex = i;
                }
                else if (iPlanConfigIndex != -1 && RegexFormatCut.IsMatch(line))
                {
                    formatRemnantIndex = i;
                    break;
                }

                i++;
            }

            if (iPlanConfigIndex == -1)
            {
                // Thrown before anything is written, so no output is produced in this case.
                throw new Exception("[PLAN_CONFIG] section does not exist");
            }

            if (formatRemnantIndex == -1 || iDLogOnIndex == -1)
            {
                // Without a remnant-cut comment or a SET_DLOG_ON line before it, the new lines go
                // directly under the header and no old line is dropped.
                fileLines.InsertRange(iPlanConfigIndex, LinesToAdd);
                File.WriteAllLines(OutFile, fileLines);
                return;
            }

            var outputLines = new List<string>();
            outputLines.AddRange(text.Take(iDLogOnIndex + 1));
            outputLines.AddRange(LinesToAdd);

            // Every line from the remnant comment to the end of the file is trimmed and filtered,
            // including any later sections.
            var remnantLines = text.Skip(formatRemnantIndex).Select(x => x.Trim()).ToList();
            var keptRemnantLines = new List<string>();

            int ic = 0;
            foreach (var line in remnantLines)
            {
                if (line.StartsWith(";"))
                {
                    keptRemnantLines.Add(line);
                    ic++;
                    continue;
                }
                // A line whose key matches is never added to the kept lines, and ic is not
                // advanced for it.
                var key = line.Split('=').First();
                if(KeysAdded.Any(x => x.Equals(key, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // ic equals keptRemnantLines.Count, so the walk starts at the last kept line.
                    // It stops at a blank line, and it stops before index 0, which is the
                    // remnant-cut comment itself.
                    for (int j = ic - 1; j > 0; j--)
                    {
                        var s = keptRemnantLines[j];
                        if (!s.StartsWith(";"))
                        {
                            break;
                        }
                        keptRemnantLines[j] = DELETE_MARKER;
                    }

                    continue;
                }

                keptRemnantLines.Add(line);

                ic++;
            }

            keptRemnantLines = keptRemnantLines.Where(x => !x.Equals(DELETE_MARKER, StringComparison.Ordinal)).ToList();
            keptRemnantLines = RemoveSequentialEmptyLines(keptRemnantLines);

            outputLines.AddRange(keptRemnantLines);

            File.WriteAllLines(OutFile, outputLines);
        }

        /// <summary>
        /// Collapses each run of empty lines into one, so "a", "", "", "b" becomes "a", "", "b",
        /// while repeated non-empty lines are kept. Walking backwards keeps the indices still to be
        /// visited valid after RemoveAt, and the list is changed in place and returned.
        /// </summary>
        private List<string> RemoveSequentialEmptyLines(List<string> list)
        {
            for (int i = list.Count - 1; i >= 1; i--)
            {
                var item = list[i];
                if(item == list[i - 1])
                {
                    if(item.Length == 0)
                    {
                        list.RemoveAt(i);
                    }
                }
            }
            return list;
        }
    }
}
