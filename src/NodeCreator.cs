/*
 * Parses an XML text fragment in the context of an existing node and returns one node from it. The
 * text is parsed as the children of a childless copy of the given node, and attributes whose names
 * start with xmlns or version are stripped from that copy. Depending on the method, the first or
 * the last parsed node is returned. The copy has the same owner document as the given node, so the
 * result can be inserted into that document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Fenvovan.LORRERIX.PostProcessor
{
    static internal class NodeCreator
    {
        /// <summary>
        /// The literal character reference text is swapped for a zero-width space (U+200B) before
        /// parsing, so the parsed content holds that character where the reference stood.
        /// </summary>
        private const string NL_ORIG = "&#10;";
        private const string NL_REPLACE = "\u200B";

        /// <summary>
        /// Only the first top-level node of the parsed text is returned and any following nodes are
        /// dropped; empty text yields null, and malformed text makes the InnerXml setter throw an
        /// XmlException.
        /// </summary>
        internal static XmlNode CreateNodeFromText_Generic(this XmlNode root, string text)
        {
            var list = new List<XmlAttribute>();
            // CloneNode(false) copies the element and its attributes but none of its children, and
            // the copy is not attached to the document tree.
            var frag = root.CloneNode(false);
            frag.InnerXml = text.Replace(NL_ORIG, NL_REPLACE);
            if (frag.Attributes != null)
            {
                foreach (XmlAttribute att in frag.Attributes)
                {
                    if (att.Name.StartsWith("xmlns", StringComparison.OrdinalIgnoreCase)
                        || att.Name.StartsWith("version", StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(att);
                    }
                }

                // The attributes are removed after the loop because removing them from the
                // collection while it is being enumerated would break the enumeration.
                list.ForEach(x => frag.Attributes.Remove(x));
            }
            //frag verwenden ;)
            return frag.FirstChild;
        }

        /// <summary>
        /// Derived from CreateNodeFromText_Generic because this method had a line break at the end 
        /// that would properly be in quotes but does not seem to convert the line breaks to a XML line break.
        /// </summary>
        public static XmlNode CreateNodeFromText_Part5(this XmlNode root, string text)
        {
            // Same steps as CreateNodeFromText_Generic, except that the last top-level node is
            // returned, so for the text "<a/><b/>" this gives b where the generic version gives a.
            var list = new List<XmlAttribute>();
            var frag = root.CloneNode(false);
            frag.InnerXml = text.Replace(NL_ORIG, NL_REPLACE);
            if (frag.Attributes != null)
            {
                foreach (XmlAttribute att in frag.Attributes)
                {
                    if (att.Name.StartsWith("xmlns", StringComparison.OrdinalIgnoreCase)
                        || att.Name.StartsWith("version", StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(att);
                    }
                }

                list.ForEach(x => frag.Attributes.Remove(x));
            }
            //frag verwenden ;)
            return frag.LastChild;
        }

        #region XpathReplace issue

        /// <summary>
        /// The Part3, Part4, Part6 and Part7 variants all forward unchanged to
        /// CreateNodeFromText_Generic and so behave identically.
        /// </summary>
        public static XmlNode CreateNodeFromText_Part3(this XmlNode root, string text)
        {
            return CreateNodeFromText_Generic(root, text);
        }

        public static XmlNode CreateNodeFromText_Part4(this XmlNode root, string text)
        {
            return CreateNodeFromText_Generic(root, text);
        }

        public static XmlNode CreateNodeFromText_Part6(this XmlNode root, string text)
        {
            return CreateNodeFromText_Generic(root, text);
        }

        public static XmlNode CreateNodeFromText_Part7(this XmlNode root, string text)
        {
            return CreateNodeFromText_Generic(root, text);
        }

        #endregion
    }
}
