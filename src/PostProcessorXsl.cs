/*
 * Upgrades a post-processor XSL stylesheet. It loads the file into an XmlDocument, runs eight
 * fixed edit steps on that one document, then writes the result to OutFile. The steps share
 * _xmlDocument, _root and _nsMgr, which OpenDocument sets up, so Transform has to call it first
 * and SaveDocument last. Each step finds anchor nodes by XPath using the xsl and msxsl prefixes,
 * then inserts, replaces or removes nodes. New nodes are built from resource text through
 * NodeCreator, with whitespace nodes added around them to keep the layout. Part2 merges the
 * embedded C# script block by block, using an ANTLR parser to find named blocks and their text
 * offsets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Antlr4.Runtime;
using Fenvovan.LORRERIX.PostProcessor.Parsing.McsScript;

namespace Fenvovan.LORRERIX.PostProcessor
{
    /// <summary>
    /// Each instance handles one input/output pair, and Transform reads the input file again every
    /// time it runs.
    /// </summary>
    public class PostProcessorXsl : IPostProcessor
    {
        /// <summary>
        /// The line-feed character reference as it is written in the source text. Once loaded,
        /// XmlDocument would hold it as a plain newline, and the writer would output it as a raw
        /// line break.
        /// </summary>
        private const string NL_ORIG = "&#10;";
        /// <summary>
        /// Zero-width space that stands in for each &amp;#10; while the document is in memory.
        /// OpenDocument swaps it in and SaveDocument swaps it back, so any such character already
        /// in the input also comes out as &amp;#10;.
        /// </summary>
        private const string NL_RUNTIME = "\u200B";
        private XmlElement _root;
        private XmlDocument _xmlDocument;
        /// <summary>
        /// Matches xsl:text content that begins with "(MIRROR NO)" with any run of whitespace
        /// between the two words, such as "(MIRROR         NO)". Part5 uses it as its second
        /// anchor.
        /// </summary>
        private static readonly Regex RegexPart5 = new Regex(@"^\(MIRROR\s+NO\)\s*", RegexOptions.Compiled);
        /// <summary>
        /// Marks a numbered line: optional spaces, digits, optional spaces, then a dot. Part0 runs
        /// its stricter version pattern only on lines that pass this.
        /// </summary>
        private static readonly Regex RegexComment = new Regex(@"^\s*\d+\s*\..*$");
        private XmlNamespaceManager _nsMgr;

        public string InputFile { get; }

        public string OutFile { get; }

        public PostProcessorXsl(string inputFile, string outFile)
        {
            InputFile = inputFile;
            OutFile = outFile;
        }

        private void OpenDocument()
        {
            var txt = File.ReadAllText(InputFile);

            // Swapping before LoadXml means the parser never sees the entity, so the line feeds it
            // encodes survive as placeholders instead of blending with real newlines.
            txt = txt.Replace(NL_ORIG, NL_RUNTIME);
            // PreserveWhitespace keeps the original indentation nodes. The Part steps add their
            // own whitespace nodes next to what they insert so the output matches that layout.
            _xmlDocument = new XmlDocument { PreserveWhitespace = true };
            _xmlDocument.LoadXml(txt);
            _root = _xmlDocument.DocumentElement;
            // Every XPath query in the Part steps relies on the prefixes registered here. The
            // names only need to match the queries, not the prefixes used inside the file.
            _nsMgr = new XmlNamespaceManager(_xmlDocument.NameTable);
            _nsMgr.AddNamespace("xsl", "http://www.w3.org/1999/XSL/Transform");
            _nsMgr.AddNamespace("msxsl", "urn:schemas-microsoft-com:xslt");
        }

        public void Transform()
        {
            // All steps work on the in-memory document, and SaveDocument is reached only when
            // every step succeeds. An exception from any step therefore leaves OutFile unwritten
            // and passes to the caller.
            OpenDocument();

            // Order matters where steps share anchors. When Part4 appends TemplateMetaInformation
            // as the last top-level template, Part7's fallback later inserts the Root/Info
            // template before it.
            Part0_AdjustComment(_xmlDocument, _root, _nsMgr);
            Part1_AddMetadataNS(_root);
            Part2_AddFunctions(_xmlDocument, _root, _nsMgr);
            Part3_AddConfiguration(_xmlDocument, _root, _nsMgr);
            Part4_CreateMetaDataTemplate(_xmlDocument, _root, _nsMgr);
            Part5_TemplateCallTemplateCodeProduction(_xmlDocument, _root, _nsMgr);
            Part6_AddCodeForNCFooter(_xmlDocument, _root, _nsMgr);
            Part7_AddMetaDataToRootInfo(_xmlDocument, _root, _nsMgr);
            
            SaveDocument();
        }

        private void Part0_AdjustComment(XmlDocument xmlDocument, XmlElement root, XmlNamespaceManager nsMgr)
        {
            // Only comments that are direct children of the document, outside the root element,
            // are considered, and only the first of them.
            var lastRevComment = xmlDocument.ChildNodes.OfType<XmlComment>().FirstOrDefault();
            if (lastRevComment == null)
            {
                throw new Exception("Cannot find any comments in the file");
            }

            var originalText = lastRevComment.InnerText;
            if (!originalText.Trim().ToLowerInvariant().StartsWith("revision list"))
            {
                throw new Exception("The first comment in file is not a revision comment");
            }

            // Splitting on "\n" and then trimming also drops "\r", so CRLF and LF comments behave
            // alike. Reversing makes the loop start from the newest entry at the bottom.
            var lines = originalText.Split(new[] { "\n" }, StringSplitOptions.None).Select(x => x.Trim()).ToList();
            lines.Reverse();
            var versionText = "";
            var versionNumber = -1;

            // The loop stops at the lowest line in the comment that carries both a number and
            // "Version" followed by four digits, a dot and two digits. Unnumbered lines, and
            // numbered lines without that version text, are passed over.
            foreach (var line in lines)
            {
                if (RegexComment.IsMatch(line))
                {
                    // A line can pass RegexComment and still fail this pattern. An unmatched Match
                    // holds only the whole-match group, so Groups.Count is 1 and the search goes on
                    // to the numbered line before it.
                    var match = Regex.Match(line, $@"(\d+)\.\s*(Version\s+\d{{4}}\.\d{{2}})");
                    if (match.Groups.Count > 1)
                    {
                        // The group holds only digits, so int.Parse fails here only on a run too
                        // long for int, which throws OverflowException.
                        versionNumber = int.Parse(match.Groups[1].Value);
                        versionText = match.Groups[2].Value;
                        break;
                    }
                }
            }

            // Worked case: if the lowest matching line is "7. Version 1234.56, ...", the new entry
            // starts "8. Version 1234.56, ", followed by the current date with invariant English
            // month names and the team text. The version string is copied, not raised.
            if (versionNumber >= 0)
            {
                var now = DateTime.Now;
                // Appending to InnerText keeps the whole existing list and adds the new entry
                // after its last character, inside the same comment node.
                lastRevComment.InnerText = lastRevComment.InnerText +
                                           "\r\n  " +
                                           $"{versionNumber + 1}. {versionText}, {now.ToString("dd. MMMM yyyy", CultureInfo.InvariantCulture)}, Machine Insight Team {Environment.NewLine}" +
                                           $"      Goals:" + Environment.NewLine +
                                           $"      - Configuration for Machine Insight MetaDataHeader support added programmatically (MetaDataHeader version 4, program version 1.0) " +
                                           Environment.NewLine;
            }
            else
            {
                throw new Exception("Revision comment not in expected format");
            }
        }

        private void SaveDocument()
        {
            // The XmlTextWriter opens OutFile, and CloseOutput lets disposing the outer writer
            // close it. Both using blocks must end before the file is read back below.
            using (var textWriter = new XmlTextWriter(OutFile, Encoding.UTF8))
            using (var xmlWriter = XmlWriter.Create(textWriter, new XmlWriterSettings { CloseOutput = true }))
            {

                _xmlDocument.Save(xmlWriter);
            }

            // This second pass puts the "&#10;" entities back after the writer has emitted the
            // placeholders as raw characters. File.WriteAllText writes UTF-8 without a BOM, so the
            // finished file has none.
            var outText = File.ReadAllText(OutFile, Encoding.UTF8);
            outText = outText.Replace(NL_RUNTIME, NL_ORIG);
            File.WriteAllText(OutFile, outText);
        }

        private void Part1_AddMetadataNS(XmlElement root)
        {
            // Checks the attribute by its literal name, so an existing MetaData prefix declaration
            // is reused rather than duplicated. A different value is overwritten with "MetaData".
            if (!root.HasAttribute("xmlns:MetaData"))
            {
                var newNsMetaData = _xmlDocument.CreateAttribute("xmlns:MetaData");
                newNsMetaData.InnerText = "MetaData";
                XmlAttribute elem = null;
                // Placement only affects attribute order in the output. The new declaration goes
                // right after xmlns:msxsl when that declares the Microsoft XSLT namespace (name
                // and value compared case-insensitively), and at the end otherwise.
                foreach (XmlAttribute xmlAttribute in root.Attributes)
                {
                    if (xmlAttribute.Name.Equals("xmlns:msxsl", StringComparison.OrdinalIgnoreCase) &&
                        xmlAttribute.Value.Equals("urn:schemas-microsoft-com:xslt", StringComparison.OrdinalIgnoreCase))
                    {
                        elem = xmlAttribute;
                        break;
                    }
                }
                if (elem != null)
                {
                    root.Attributes.InsertAfter(newNsMetaData, elem);
                }
                else
                {
                    root.Attributes.Append(newNsMetaData);
                }
            }
            else if (!root.GetAttribute("xmlns:MetaData").Equals("MetaData", StringComparison.Ordinal))
            {
                root.SetAttribute("xmlns:MetaData", "MetaData");
            }
        }
        
        /// <summary>
        /// Adds the new functions to the MCS-Scripts C# script.
        /// </summary>
        private void Part2_AddFunctions(
            XmlDocument doc,
            XmlElement root,
            XmlNamespaceManager nsmgr)
        {

            // The script element is searched anywhere in the document and must carry both
            // attributes. Its first child is dropped only when it is whitespace, because fresh
            // whitespace is added around the CDATA below.
            var nodeMcsScripts = root.SelectSingleNode("//msxsl:script[@implements-prefix='MCS-Scripts' and @language='C#']", nsmgr);
            if (nodeMcsScripts == null)
            {
                throw new Exception("Unable to locate node 'msxsl:script'");
            }

            //Remove first whitespace
            if (nodeMcsScripts.ChildNodes[0] is XmlWhitespace ws) nodeMcsScripts.RemoveChild(ws);

            // The merge input is InnerText, which joins the text of all children, so after the
            // leading whitespace is removed it is mainly the CDATA code. Merge returns the full
            // new script body.
            var replacementText = Merge(
                nodeMcsScripts.InnerText,
                Properties.Resources.MCS_Scripts_Part2,
                Properties.Resources.MCS_Script_Part2_IsCut);

            var cdata = doc.CreateCDataSection(replacementText);
            XmlNode existingCdataNode = null;

            // The loop keeps the last CDATA child. If the script holds several, only the last is
            // replaced and the others stay.
            foreach (var x in nodeMcsScripts.ChildNodes)
            {
                if (x is XmlNode node && node.NodeType == XmlNodeType.CDATA)
                {
                    existingCdataNode = node;
                }
            }

            if (existingCdataNode == null)
            {
                throw new Exception("Node 'msxsl:script' should have a CDATA section but it does not have it");
            }

            // The indent goes in before the old CDATA while that node is still in the tree to act
            // as anchor. Then the CDATA is swapped, and the closing whitespace is appended after
            // all children.
            nodeMcsScripts.InsertBefore(doc.CreateWhitespace(Environment.NewLine + "    "), existingCdataNode);
            nodeMcsScripts.ReplaceChild(cdata, existingCdataNode);
            nodeMcsScripts.AppendChild(doc.CreateWhitespace("\r\n  "));
        }

        /// <summary>
        /// Adds configuration
        /// </summary>
        private void Part3_AddConfiguration(
            XmlDocument doc,
            XmlElement root,
            XmlNamespaceManager nsmgr)
        {
            // Each missing level (template, Parameters as its direct child,
            // CategoryNcSpecificatons as a direct child of Parameters) throws with the path it
            // expected, before anything is changed.
            var xslRootConfiguration = root.SelectSingleNode("//xsl:template[@match='Root-Configuration']", nsmgr);
            if (xslRootConfiguration == null)
            {
                throw new Exception("File does not contain node <xsl:template match=\"Root-Configuration\">");
            }

            //Locate the node
            var xslElParameters = xslRootConfiguration.SelectSingleNode("xsl:element[@name='Parameters' and @namespace='urn:MCS-IEParameters']", nsmgr);

            if (xslElParameters == null)
            {
                throw new Exception("Node <xsl:template match=\"Root-Configuration\"> does not contain child <xsl:element name=\"Parameters\" namespace=\"urn:MCS-IEParameters\"> ");
            }

            //Locate another node
            var xslElCatNc = xslElParameters.SelectSingleNode("xsl:element[@name='CategoryNcSpecificatons' and @namespace='urn:MCS-IEParameters']", nsmgr);

            if (xslElCatNc == null)
            {
                throw new Exception("Node <xsl:element name=\"Parameters\" namespace=\"urn:MCS-IEParameters\">  does not contain child <xsl:element name=\"CategoryNcSpecificatons\" namespace=\"urn:MCS-IEParameters\">");
            }

            // Only the first Param0x0019 element in document order is removed, wherever it sits.
            // This happens before the new block is inserted, so the search cannot hit the inserted
            // nodes.
            var xslElParam0X0019 = root.SelectSingleNode("//xsl:element[@name='Param0x0019']", nsmgr);
            xslElParam0X0019?.ParentNode?.RemoveChild(xslElParam0X0019);
            var toInsert = NodeCreator.CreateNodeFromText_Part3(_root, Properties.Resources.Root_Configuration_Part3);
            // InsertAfter returns the whitespace node, which then anchors the new block. The block
            // ends up right after CategoryNcSpecificatons, separated by a blank line and
            // indentation.
            var whitespaceNode = xslElParameters.InsertAfter(doc.CreateWhitespace("\n\n      "), xslElCatNc);
            xslElParameters.InsertAfter(toInsert, whitespaceNode);
        }

        /// <summary>
        /// Creates a template name="TemplateMetaInformation"
        /// </summary>
        private void Part4_CreateMetaDataTemplate(
            XmlDocument doc,
            XmlElement root,
            XmlNamespaceManager nsmgr)
        {
            // Check existence of TemplateMetaInformation
            var xslTemplateMetaInformation = root.SelectSingleNode("//xsl:template[@name='TemplateMetaInformation']", nsmgr);

            // If the template exists anywhere, it is swapped in place for the resource version, so
            // running the step again does not add a second copy.
            if (xslTemplateMetaInformation != null)
            {
                var newNode = NodeCreator.CreateNodeFromText_Part4(_root, Properties.Resources.MetaData_Template_Part4);

                xslTemplateMetaInformation.ParentNode!.ReplaceChild(newNode, xslTemplateMetaInformation);
            }
            else
            {
                //This is the case for newer post processors
                //Existence of last template
                var allXslTemplates = root.SelectNodes("xsl:template", nsmgr);
                if( allXslTemplates == null ) { throw new Exception("Enabled to locate any <xsl:template> nodes"); }
                // Only direct xsl:template children of the root count here. The new template and
                // its leading blank line go after the last of them.
                var lastXslTemplate = allXslTemplates[allXslTemplates.Count - 1];

                var wxml = doc.CreateWhitespace("\n\n  ");
                root.InsertAfter(wxml, lastXslTemplate);

                // Generate new xsl code for meta information
                var metaDataTemplate = NodeCreator.CreateNodeFromText_Part4(_root, Properties.Resources.MetaData_Template_Part4);
                root.InsertAfter(metaDataTemplate, wxml);
            }
        }

        private void Part5_TemplateCallTemplateCodeProduction(
            XmlDocument doc, 
            XmlElement root,
            XmlNamespaceManager nsmgr)
        {
            // Unlike Part6, this only finds a TemplateCodeProduction that is a direct child of the
            // root.
            var templateProduction = root.SelectSingleNode("xsl:template[@name='TemplateCodeProduction']", nsmgr);
            if (templateProduction != null)
            {
                // Calling of this metadata template - Option 1 - instert for custom database 
                var callTemplateMetaDataTemplate = templateProduction.SelectSingleNode(".//xsl:call-template[@name='TemplateMetaInformation']", nsmgr);
                // Both lookups search any depth inside that template. Only the first xsl:if whose
                // test is exactly "Database" is used.
                var ifXslTest = templateProduction.SelectSingleNode(".//xsl:if[@test='Database']", nsmgr);

                if (ifXslTest != null)
                {
                    // The first existing call to the metadata template is removed before the new
                    // one is inserted, so the call is moved rather than duplicated.
                    if (callTemplateMetaDataTemplate != null) { callTemplateMetaDataTemplate.ParentNode?.RemoveChild(callTemplateMetaDataTemplate); }

                    var wxml = ifXslTest.ParentNode!.InsertAfter(doc.CreateWhitespace("\r\n    "), ifXslTest);
                    //Template Call
                    var newNode = ifXslTest.ParentNode.InsertAfter(
                        NodeCreator.CreateNodeFromText_Part5(root, " <xsl:call-template name=\"TemplateMetaInformation\" />"), 
                        wxml);

                    ifXslTest.ParentNode.InsertAfter(doc.CreateWhitespace("\r\n"), newNode);
                    return;
                }
                else
                {
                    //Calling of this metadata template - Option 2 -  alternative insert position
                    var allXslTexts = templateProduction.SelectNodes(".//xsl:text", nsmgr);
                    // Takes the first xsl:text in document order whose text starts with the MIRROR
                    // NO marker. Its trailing &#10; is already the placeholder by this point, and
                    // the regex does not need to match it.
                    var mirrorTextNode = allXslTexts?.OfType<XmlNode>().FirstOrDefault(x => RegexPart5.IsMatch(x.InnerText));
                    if (mirrorTextNode != null)
                    {
                        if (callTemplateMetaDataTemplate != null) { callTemplateMetaDataTemplate.ParentNode?.RemoveChild(callTemplateMetaDataTemplate); }

                        var wxml = mirrorTextNode.ParentNode!.InsertAfter(doc.CreateWhitespace("\r\n  "), mirrorTextNode);
                        var newNode = mirrorTextNode.ParentNode!.InsertAfter(
                            NodeCreator.CreateNodeFromText_Part5(root, " <xsl:call-template name=\"TemplateMetaInformation\" />"), wxml);

                        mirrorTextNode.ParentNode.InsertAfter(doc.CreateWhitespace("\r\n  "), newNode);
                        return;
                    }
                }
            }

            // Reached when the template is not a direct child of the root or has neither anchor.
            // In that case any existing call is left where it was.
            throw new Exception("Element  <xsl:call-template name=\"TemplateMetaInformation\" /> does not exist or it exists but cannot find <xsl:if test=\"Database\"> or <xsl:text>(MIRROR         NO)&#10;</xsl:text>");
        }


        /// <summary>
        /// Adds the NC footer
        /// </summary>
        private void Part6_AddCodeForNCFooter(
            XmlDocument doc,
            XmlElement root,
            XmlNamespaceManager nsmgr)
        {
            //Old post processors
            XmlNode xslTemplateCodeProduction = root.SelectSingleNode("//xsl:template[@name='TemplateCodeProduction']", nsmgr);

            if (xslTemplateCodeProduction == null)
            {
                throw new Exception("Element <xsl:template name=\"TemplateCodeProduction\"> does not exist in file");
            }

            //New post processors
            XmlNode param0X0012Node = null;
            // Scans only direct children and keeps the last one whose markup contains "0x0012".
            // When none does, the step changes nothing and raises no error.
            foreach (var x in xslTemplateCodeProduction.ChildNodes)
            {
                if (x is XmlNode node && node.InnerXml.Contains("0x0012"))
                {
                    param0X0012Node = node;
                }
            }
            
            if (param0X0012Node != null)
            {
                // Resulting order before that child: footer block, a blank line, four spaces of
                // indent, then the 0x0012 child. The footer is inserted before the whitespace node
                // so both land ahead of it.
                var xmlWhitespace = xslTemplateCodeProduction.InsertBefore(_xmlDocument.CreateWhitespace("\n\n"), param0X0012Node);

                // Only the first xsl:if with exactly this test string is removed, from anywhere in
                // the document, and only when a 0x0012 child was found.
                var xslIfParam0X0019 = root.SelectSingleNode("//xsl:if[@test=\"/Root/Parameter[@ID='0x0019']/@value and /Root/Parameter[@ID='0x0019']/@value='2'\"]", nsmgr);
                if (xslIfParam0X0019 != null)
                {
                    xslIfParam0X0019.ParentNode?.RemoveChild(xslIfParam0X0019);

                }
                xslTemplateCodeProduction.InsertBefore(
                    NodeCreator.CreateNodeFromText_Part6(_root, Properties.Resources.NC_Footer_Part6),
                    xmlWhitespace);

                if (param0X0012Node != null)
                {
                    param0X0012Node.ParentNode?.InsertBefore(doc.CreateWhitespace("    "), param0X0012Node);
                }
            }
        }

        private void Part7_AddMetaDataToRootInfo(
            XmlDocument doc,
            XmlElement root,
            XmlNamespaceManager nsmgr)
        {
            var xslRootInfoTemplate = root.SelectSingleNode("//xsl:template[@match='Root/Info']", nsmgr);
            var newNode = NodeCreator.CreateNodeFromText_Part7(_root, Properties.Resources.MetaData_Code_Part7);

            // Without a Root/Info template, the new one goes before the last top-level
            // xsl:template, not after it. Otherwise the existing template is replaced in place,
            // with the root as its parent.
            if (xslRootInfoTemplate == null)
            {
                var allXslTemplates = root.SelectNodes("xsl:template", nsmgr);
                if(allXslTemplates == null)
                {
                    throw new Exception("Cannot locate any <xsl:template> nodes");
                }
                var node = allXslTemplates[allXslTemplates.Count - 1];
                root.InsertBefore(newNode, node);
            }
            else
            {
                root.ReplaceChild(newNode, xslRootInfoTemplate);
            }
        }

        /// <summary>
        /// Replace last occurence
        /// </summary>
        string ReplaceLastOccurrence(string src, string find, string replace)
        {
            int place = src.LastIndexOf(find, StringComparison.Ordinal);

            if (place == -1)
                return src;

            return src.Remove(place, find.Length).Insert(place, replace);
        }


        /// <summary>
        /// Returns the original script with every block the diff redefines cut out, then the whole
        /// diff, then those add-only blocks the original lacks. Blocks match on equal Name and
        /// Args, and Start and End are inclusive character offsets into the string they were parsed
        /// from. Example: original has Foo(int) and Bar(), diff has Foo(int), add-only has Bar()
        /// and Baz(). The result is the original minus Foo, then the diff, then Baz.
        /// </summary>
        public string Merge(string originalContent , string diffContent, string addOnlyIfMissing)
        {
            var oldCsBlocks = AntlrPostProcessor(originalContent).ToList();
            var newCsBlocks = AntlrPostProcessor(diffContent).ToList();
            var toAddBlocksPotential = AntlrPostProcessor(addOnlyIfMissing).ToList();
            
            var mergeContent = new StringBuilder(originalContent);

            //Remove blocks
            var toDelete = oldCsBlocks
                .Where(x =>
                    newCsBlocks.Any(n =>
                        n.Name == x.Name && n.Args == x.Args))
                .ToList();
            // Cutting from the back keeps the offsets of earlier blocks valid, since each removal
            // only shifts text after it. This relies on the parser yielding blocks in text order.
            toDelete.Reverse();
            foreach (var csb in toDelete)
            {
                mergeContent.Remove(csb.Start, (csb.End - csb.Start) + 1);
            }

            var mergeContentAsString = mergeContent.ToString();
            // The check runs against the original block list, including blocks cut above. An
            // add-only block is therefore skipped whenever the original had one with the same Name
            // and Args.
            var toAdd = toAddBlocksPotential
                .Where(x =>
                    oldCsBlocks.All(n =>
                        n.Name != x.Name || n.Args != x.Args))
                .ToList();

            if (toAdd.Count == 0)
            {
                // With nothing to add, the result ends with the diff text and no extra newline.
                return $"{mergeContentAsString}{Environment.NewLine}{diffContent}";
            }

            // Each add-only block is cut out of the add-only text by its offsets, and the blocks
            // are joined with newlines.
            var textsToAdd = string.Join(
                Environment.NewLine,
                toAdd.Select(
                    x => addOnlyIfMissing.Substring(x.Start, (x.End - x.Start) + 1)));

            return $"{mergeContentAsString}{Environment.NewLine}{diffContent}{Environment.NewLine}{textsToAdd}";

        }


        /// <summary>
        /// Antlr parsing
        /// </summary>
        public static IEnumerable<CsBlockDefinition> AntlrPostProcessor(string content)
        {

            // Builds a fresh lexer, token stream and parser on each call, starting at the program
            // rule. The visitor turns the tree into block definitions, which Merge materializes
            // with ToList.
            var lexer = new McsScriptLexer(new AntlrInputStream(content));
            var tokenStream = new CommonTokenStream(lexer);
            var parser = new McsScriptParser(tokenStream);
            var ast = parser.program(); 
            var productionVisitor = new McsScriptVisitor();
            return productionVisitor.Visit(ast);
        }
        
    }
}
