/*
 * XML helpers: namespace declarations are stripped by running a regex over the serialized document
 * and reparsing, and strings are HTML-decoded.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Lorralor.Assemble.Model.Communication
{
    public static class Utils
    {
        public static XDocument RemoveNamespaces(XDocument oldXml)
        {
            try
            {
                // Removes xmlns and xmlns:prefix attributes with double-quoted values only;
                // prefixes on names stay, so a document using them fails to reparse and the
                // XmlException is rethrown with the original XML appended to its message.
                return XDocument.Parse(Regex.Replace(oldXml.ToString(), @"(xmlns:?[^=]*=[""][^""]*[""])", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Multiline));
            }
            catch (XmlException ex)
            {
                throw new XmlException(ex.Message + oldXml.ToString());
            }
        }

        public static XDocument RemoveNamespaces(string oldXml)
        {
            return RemoveNamespaces(System.Xml.Linq.XDocument.Parse(oldXml));
        }

        public static string UnescapeString(string escapedString)
        {
            // Decodes HTML entities, e.g. "&lt;a&gt;" becomes "<a>".
            return HttpUtility.HtmlDecode(escapedString);
        }
    }
}
