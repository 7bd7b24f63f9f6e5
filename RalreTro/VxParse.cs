/*
 * Turns received XML text into VxTag trees. ParseTags locates the outer container by plain string
 * search and parses it with LINQ to XML. It then checks the PNR version, creates a tag for each
 * known child element, sorts those tags by ExecutionPriority and parses each one. Nested tags
 * recurse through GetAllChilds, which wrapper tags call from their Parse. Failures are reported by
 * returning null and, when a reply telegram is given, by setting its header error code.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using RalreTro.Tags;
using RalreTro.Telegrams;
using MyDebug;

namespace RalreTro
{
    public static class VxParse
    {
        /// <summary>
        /// Callback shape for GetAllChilds, typically a tag's AddElement.
        /// </summary>
        public delegate void DelegateVxTag(VxTag tag);
        /// <summary>
        /// Callback for ParseTags, invoked with each successfully parsed top-level child and the
        /// caller's extra arguments.
        /// </summary>
        public delegate void DelegateVxTagArgs(VxTag tag, params object[] args);

        /// <summary>
        /// Returns the text from the first "&lt;innerTag&gt;" through the first
        /// "&lt;/innerTag&gt;", tags included, or null if either is absent. For example,
        /// "ab&lt;X&gt;&lt;Y/&gt;&lt;/X&gt;c" with "X" yields "&lt;X&gt;&lt;Y/&gt;&lt;/X&gt;". The
        /// start tag must match exactly, so an opening tag with attributes is not found.
        /// </summary>
        static string GetInnerData(string data, string innerTag)
        {
            string startTag = "<" + innerTag + ">";
            string endTag = "</" + innerTag + ">";
            int posStart = data.IndexOf(startTag);
            int posEnd = data.IndexOf(endTag);
            if (posStart == -1 || posEnd == -1)
                return null;

            int len = posEnd - posStart + endTag.Length;
            return data.Substring(posStart, len);
        }

        // starting point for parsing the original response-telegram
        public static bool ParseTags(string data, VxTelegram vt)
        {
            // No reply telegram and no per-child callback are passed, so errors show up only as
            // the false result.
            VxTag tag = ParseTags(data, null, null);
            if (tag == null)
                return false;

            // AddTag builds vt's frame first if needed, so the root tag lands inside vt's
            // container.
            vt.AddTag(tag);
            return true;
        }

        // starting point for parsing the original response-telegram
        public static VxTag ParseTags(string data, VxTelegram replyTelegram, DelegateVxTagArgs functionForEveryChild, params object[] functionArgs)
        {
            string xmlData = data;
            string rootTagName = null;
            // tags are searched for in the order shown here.
            // e.g.: if for data: "MSL_MSG" is returned, then "PRC_SST" will not be searched.
            string[] tags = new string[] { "MSL_MSG", "PRC_SST" };
            // Replaced as soon as a container name is found in the data.
            VxTag rootTag = new VxTag();

            foreach (string tagName in tags)
            {
                // If neither name is found, xmlData ends up null; XDocument.Parse then throws, and
                // the catch below turns that into the XML error path.
                xmlData = GetInnerData(data, tagName);
                if (xmlData != null)
                {
                    rootTagName = tagName;
                    rootTag = VxTag.CreateTag(rootTagName);
                    if (rootTag != null)
                        break;

                    MyDbg.WriteLine("konnte rootTag '" + rootTagName + "' nicht erzeugen");
                    // A matched name that CreateTag cannot build stops parsing rather than trying
                    // the next name.
                    return null;
                }
            }

            XDocument xDoc;
            try { xDoc = XDocument.Parse(xmlData); }
            catch (Exception) { xDoc = null; }

            if (xDoc == null)
            {
                MyProt.WriteLine(ConsoleColor.Red, "fatal error in XML");
                if (replyTelegram != null)
                    replyTelegram.Header.COD = VxHeader.ErrorCode.XmlSyntaxError;
                return null;
            }

            // =============== BugFix PNR
            var rootElement = xDoc.Element(rootTagName);
            // Only a direct PNR child is checked; without one, no version check happens.
            var pnrElement = rootElement.Element("PNR");
            if (pnrElement != null)
            {
                VxTag tagPNR = new PNR() { xElement = pnrElement };
                tagPNR.Parse(pnrElement);      // e.g. '02'
                // The raw element text is compared, such as "21" or "0201", not a parsed integer.
                if (!XmlVersionOkay(pnrElement.Value))
                {
                    MyProt.WriteLine(ConsoleColor.Red, "falsche XML Version");
                    if (replyTelegram != null)
                        replyTelegram.Header.COD = VxHeader.ErrorCode.XmlVersionError;
                    return null;
                }
            }
            // =============== BugFix PNR Ende

            var childElements = rootElement.Elements();
            List<VxTag> childTags = new List<VxTag>();
            foreach (var item in childElements)
            {
                // Elements whose names CreateTag doesn't know are skipped silently.
                VxTag tag = VxTag.CreateTag(item.Name.LocalName);
                if (tag != null)
                {
                    tag.xElement = item;
                    childTags.Add(tag);
                }
            }

            // OrderBy is stable, so tags with equal ExecutionPriority keep their document order.
            childTags = childTags.OrderBy(c => c.ExecutionPriority).ToList();

            foreach (VxTag tag in childTags)
            {
                var c = tag.xElement;
                if (c == null)
                {
                    if(replyTelegram != null)
                        replyTelegram.Header.COD = VxHeader.ErrorCode.XmlSyntaxError;
                    return null;
                }

                // A tag whose Parse returns false is dropped and gets no callback.
                if (tag.Parse(c))
                {
                    rootTag.AddElement(tag);
                    if (functionForEveryChild != null)
                        functionForEveryChild(tag, functionArgs);
                }
            }
            return rootTag;
        }

        /// <summary>
        /// Unlike ParseTags, this handles children in document order, with no priority sort.
        /// </summary>
        public static void GetAllChilds(XElement xe, DelegateVxTag function)
        {
            if (xe != null && xe.HasElements)
            {
                // Only element children are visited; text or comment nodes between them are skipped.
                foreach (var item in xe.Elements())
                {
                    VxTag tag2 = VxTag.CreateTag(item.Name.LocalName);
                    if (tag2 != null)
                    {
                        tag2.xElement = item;
                        if (tag2.Parse(item))
                        {
                            if (function != null)
                                function(tag2);
                            // Runs after the callback, so the callback has already handed the tag
                            // on when Parsed is called.
                            tag2.Parsed();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// xml version is '21' for old devices, or '0201' for new devices
        /// </summary>
        public static bool XmlVersionOkay(string s)
        {
            // Two-character form, version digit followed by revision digit; with xmlVersion 2 and
            // xmlRevision 1 this accepts "21".
            if (s.Length == 2)
                return s == $"{Constants.xmlVersion}{Constants.xmlRevision}";

            // The four-character form pads each part with a zero, giving "0201" for the same
            // values; other lengths, such as "201", fail.
            if (s.Length == 4)
                return s == $"0{Constants.xmlVersion}0{Constants.xmlRevision}";

            return false;
        }

        public static bool XmlVersionOkay(int n)
        {
            // Values below 100 must equal 21, and all others must equal 201; so 21 and 201 pass,
            // while 20, 202 and 2101 fail, because this overload compares against fixed numbers
            // rather than Constants.
            if (n < 100)
                return (n == 21);             // old devices should be set to '21'
            else
                return (n == 201);            // new devices must be set to '201'
        }
    }
}
