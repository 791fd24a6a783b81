/*
 * Checks two pieces of PostProcessorXsl: Merge, which rewrites msxsl:script code, and
 * AntlrPostProcessor, which splits script text into spans of top-level declarations. Both tests
 * hide braces in comments, strings and character literals, so the expected spans only come out if
 * braces are matched by real parsing rather than by counting.
 */
using System;
using System.Linq;
using Fenvovan.LORRERIX.PostProcessor.Parsing.McsScript;
using Xunit;

namespace Fenvovan.LORRERIX.PostProcessor.Tests
{
    public class MergeTests
    {
        [Fact]
        public void Merge_ReplacesRedefinedFunctionsAndAddsOnlyMissingBlocks()
        {
            // This is the function that diff redefines. Its braces inside a comment, a regular
            // string, a char literal and a verbatim string must not end the block early.
            const string replaced = @"public string Quote(string s)
    {
        // a stray } in a comment
        return ""}"" + s + '{' + @""""""{"";
    }";
            // Quote(int) must survive because its argument list differs from the redefined
            // Quote(string). IsCut already exists, so the addOnlyIfMissing copy must not be added.
            const string rest = @"

    /* { */
    public string Quote(int i)
    {
        return i.ToString();
    }

    public bool IsCut(string moveType) { return false; }
";
            // The extra spaces in the parameter list still match Quote(string s), since Args are
            // kept without whitespace (see the second test).
            const string diff = @"
    public string Quote( string s )
    {
        return ""new"";
    }";
            const string isRapid = "public bool IsRapid(string moveType) { return false; }";
            // Only IsRapid is missing from the script, so it is the only block expected to be
            // appended.
            var addOnlyIfMissing = "\n    public bool IsCut(string moveType) { return true; }\n    " + isRapid;

            var merged = new PostProcessorXsl("in.xsl", "out.xsl").Merge("\n    " + replaced + rest, diff, addOnlyIfMissing);

            // The "\n    " in front of replaced stays while replaced itself is cut out exactly.
            // The diff and then the missing block follow, each after Environment.NewLine.
            Assert.Equal("\n    " + rest + Environment.NewLine + diff + Environment.NewLine + isRapid, merged);
        }

        [Fact]
        public void AntlrPostProcessor_SpansEachTopLevelDeclaration()
        {
            var declarations = new[]
            {
                "private static readonly System.Collections.Generic.Dictionary<string, int[]> counts = new Dictionary<string, int[]>(), other;",
                "public const string Brace = \"{\\\"\", Other = @\"}\"\"\";",
                "public static List<string> Names<T>(T[] items, char c = '}') { if (true) { } return null; }",
                "public struct Point : IComparable { public int X; }",
                "internal class Holder { void M() { } }",
            };
            // The leading comment and the brace-bearing comments between declarations must fall
            // outside every span.
            var script = "\n    // leading comment\n    " + string.Join("\n    /* } */\n    ", declarations) + "\n";

            var blocks = PostProcessorXsl.AntlrPostProcessor(script).ToList();

            // End is inclusive, hence the +1 in the substring length.
            Assert.Equal(declarations, blocks.Select(b => script.Substring(b.Start, b.End - b.Start + 1)));
            // A declaration with several declarators is named after its first one, for example
            // "counts" and "Brace".
            Assert.Equal(new[] { "counts", "Brace", "Names", "Point", "Holder" }, blocks.Select(b => b.Name));
            Assert.Equal(
                new[] { TypeOfStructure.Variable, TypeOfStructure.Variable, TypeOfStructure.Function, TypeOfStructure.Struct, TypeOfStructure.Class },
                blocks.Select(b => b.TypeOfStructure).ToArray());
            // Args is the parameter text with all whitespace removed, default value included.
            Assert.Equal("T[]items,charc='}'", blocks[2].Args);
        }
    }
}
