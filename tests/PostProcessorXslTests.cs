/*
 * Runs PostProcessorXsl on Data/Sample.xsl in a per-test temp folder and checks the output as XML,
 * using XPath with the xsl prefix bound. The first test also compiles the converted stylesheet and
 * runs it on a small input to confirm the added header and footer actually print. A second test
 * converts twice to check that repeated runs replace rather than duplicate, and a theory breaks
 * one anchor at a time to check each error message. Sample is internal so PresenterTests can reuse
 * the same source text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using Xunit;

namespace Fenvovan.LORRERIX.PostProcessor.Tests
{
    public class PostProcessorXslTests : IDisposable
    {
        private const string Xsl = "http://www.w3.org/1999/XSL/Transform";
        /// <summary>
        /// The footer xsl:if test is compared exactly as the converter is expected to write it.
        /// </summary>
        private const string FooterTest = "/Root/Parameter[@ID='0x0019']/@value and /Root/Parameter[@ID='0x0019']/@value='2'";
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        internal static string Sample => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Sample.xsl"));

        private string Convert(string text)
        {
            var inFile = Path.Combine(_dir, "Sample.xsl");
            var outFile = Path.Combine(_dir, "MI_Sample.xsl");
            File.WriteAllText(inFile, text);
            new PostProcessorXsl(inFile, outFile).Transform();
            return File.ReadAllText(outFile);
        }

        /// <summary>
        /// Asserting exactly one match also catches duplicates left by the conversion.
        /// </summary>
        private static XmlElement Single(XmlDocument doc, string xpath)
        {
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("xsl", Xsl);
            var nodes = doc.SelectNodes(xpath, ns)!;
            Assert.Equal(1, nodes.Count);
            return (XmlElement)nodes[0];
        }

        /// <summary>
        /// Recurses past whitespace text nodes and comments to reach the next sibling element.
        /// </summary>
        private static XmlElement NextElement(XmlNode node) => node.NextSibling is XmlElement e ? e : NextElement(node.NextSibling!);

        [Fact]
        public void Transform_AddsTheMetaDataHeaderToASampleStylesheet()
        {
            var output = Convert(Sample);
            // PreserveWhitespace keeps text nodes as written, so sibling checks see the real
            // layout.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(output);

            Assert.Contains("  2. Version 2020.03, 02. March 2020, Tool table", output);
            // The new revision entry must be numbered 3, after the existing 2, and be followed by
            // the goals and header version lines. Part of its text varies, so it is matched by a
            // pattern.
            Assert.Matches(@"\n  3\. Version 2020\.03, \d\d\. \w+ \d{4}, .*\n.*Goals:.*\n.*MetaDataHeader version 4, program version 1\.0", output);
            Assert.Equal("MetaData", doc.DocumentElement!.GetAttribute("xmlns:MetaData"));

            var script = doc.DocumentElement.GetElementsByTagName("msxsl:script")[0].InnerText;
            Assert.Contains("public string Tool(string name)", script);
            // This body from the sample is expected to be replaced by the merged script.
            Assert.DoesNotContain("return key + \"=\" + value", script);
            Assert.Single(Regex.Matches(script, @"string MetaDataLine\(").Cast<Match>());
            Assert.Single(Regex.Matches(script, @"bool IsCut\(").Cast<Match>());

            var category = Single(doc, "//xsl:element[@name='CategoryNcSpecificatons']");
            Assert.Equal("Param0x0019", NextElement(category).GetAttribute("name"));

            Single(doc, "/xsl:stylesheet/xsl:template[@name='TemplateMetaInformation']");
            var mirror = Single(doc, "//xsl:template[@name='TemplateCodeProduction']/xsl:text[starts-with(., '(MIRROR NO)')]");
            Assert.Equal("TemplateMetaInformation", NextElement(mirror).GetAttribute("name"));

            var footer = Single(doc, $"//xsl:template[@name='TemplateCodeProduction']/xsl:if[@test=\"{FooterTest}\"]");
            Assert.Contains("0x0012", NextElement(footer).InnerXml);

            // The Info template's "(INFO)" output must be removed.
            Assert.DoesNotContain("(INFO)", Single(doc, "//xsl:template[@match='Root/Info']").InnerXml);
            Assert.Contains("<xsl:text>(MIRROR NO)&#10;</xsl:text>", output);
            Assert.Contains("<xsl:text>(MetaDataFooter END)&#10;</xsl:text>", output);
            Assert.DoesNotContain("\u200B", output);

            // The converted stylesheet is complete: it compiles with its script and writes header and footer.
            var xslt = new XslCompiledTransform();
            // XsltSettings(false, true) turns off document() and turns on msxsl:script, which the
            // merged script functions need.
            xslt.Load(Path.Combine(_dir, "MI_Sample.xsl"), new XsltSettings(false, true), new XmlUrlResolver());
            var nc = new StringWriter();
            var input = "<Root><Parameter ID='0x0019' value='2'/><Parameter ID='0x0012' value='1'/><Info Tool='5' Name='Part (A)'/></Root>";
            xslt.Transform(XmlReader.Create(new StringReader(input)), null, nc);
            // The header follows (MIRROR NO). The footer comes before M30 because 0x0019 has value
            // 2. The parentheses in the Name attribute come out as brackets.
            Assert.Equal(
                "(MIRROR NO)\n(MetaDataHeader BEGIN)\n(Version: 4)\n(Tool: 5)\n(Name: Part [A])\n(MetaDataHeader END)\n" +
                "T5 M6\n(MetaDataFooter BEGIN)\n(Tool: 5)\n(Name: Part [A])\n(MetaDataFooter END)\nM30\n",
                nc.ToString());
        }

        [Fact]
        public void Transform_OfAConvertedStylesheetReplacesWhatTheFirstAdded()
        {
            // With the (MIRROR NO) text swapped for an xsl:if on Database, the call must follow
            // that element instead.
            var withDatabase = Sample.Replace("<xsl:text>(MIRROR NO)&#10;</xsl:text>", "<xsl:if test=\"Database\"/>");
            // The second pass converts already-converted output.
            var twice = Convert(Convert(withDatabase));
            var doc = new XmlDocument();
            doc.LoadXml(twice);

            // Each pass adds one revision entry, so two passes reach entry 4.
            Assert.Contains("\n  4. Version 2020.03, ", twice);
            var database = Single(doc, "//xsl:template[@name='TemplateCodeProduction']/xsl:if[@test='Database']");
            Assert.Equal("TemplateMetaInformation", NextElement(database).GetAttribute("name"));
            Single(doc, "//xsl:call-template[@name='TemplateMetaInformation']");
            Single(doc, "//xsl:template[@name='TemplateMetaInformation']");
            Single(doc, "//xsl:element[@name='Param0x0019']");
            Single(doc, $"//xsl:if[@test=\"{FooterTest}\"]");
            var script = doc.DocumentElement!.GetElementsByTagName("msxsl:script")[0].InnerText;
            Assert.Single(Regex.Matches(script, @"string MetaDataHeaderVersion\(").Cast<Match>());
            Assert.Single(Regex.Matches(script, @"bool IsCut\(").Cast<Match>());
        }

        [Theory]
        [InlineData("<!--", "<?rev ", "Cannot find any comments in the file")]
        [InlineData("Revision list", "Change list", "The first comment in file is not a revision comment")]
        [InlineData("implements-prefix=\"MCS-Scripts\"", "implements-prefix=\"Other\"", "Unable to locate node 'msxsl:script'")]
        [InlineData("match=\"Root-Configuration\"", "match=\"Other\"", "File does not contain node <xsl:template match=\"Root-Configuration\">")]
        [InlineData("(MIRROR NO)", "(MIRROR YES)", "Element  <xsl:call-template name=\"TemplateMetaInformation\" /> does not exist")]
        public void Transform_ThrowsWhenAPartLacksItsAnchor(string find, string replace, string message)
        {
            // For the "<!--" row, "-->" becomes "?>", so the comments turn into processing
            // instructions and the file stays well-formed. In the other rows "-->" is replaced by
            // itself.
            var text = Sample.Replace(find, replace).Replace("-->", find == "<!--" ? "?>" : "-->");

            var ex = Assert.Throws<Exception>(() => Convert(text));

            // StartsWith allows the message to carry further detail after the expected text.
            Assert.StartsWith(message, ex.Message);
        }
    }
}
