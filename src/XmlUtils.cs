/*
 * Reads and writes values in XmlElement trees by tag name, using defaults when text is missing or
 * unparsable. Every lookup goes through GetElement, which matches the root itself first, then the
 * first descendant with that tag in document order, and in create mode appends a new empty child
 * when nothing matches. AddElement uses create mode to set a value and then move the element to
 * the end of root.
 */
using System;
using System.Xml;

namespace Britetec.Utilities
{
    public static class XmlUtils
    {
        public static string GetElementValue(XmlElement root, string nodeName)
        {
            string result = string.Empty;
            XmlElement node = GetElement(root, nodeName);
            if (node != null)
                result = node.InnerText;
            // A missing node and an element with empty text both yield an empty string.
            return result;
        }

        public static bool GetElementBoolean(XmlElement root, string nodeName, bool def)
        {
            XmlElement node = GetElement(root, nodeName);
            // Blank text falls back to def; otherwise only text that bool.TryParse accepts, such
            // as "true" or "False", yields a value.
            if (node == null || string.IsNullOrWhiteSpace(node.InnerText))
                return def;
            bool result;
            return bool.TryParse(node.InnerText, out result) ? result : def;
        }

        public static DateTime GetElementTime(XmlElement root, string nodeName, string defaultTime)
        {
            XmlElement node = GetElement(root, nodeName);
            if (node == null)
                return DateTime.Parse(defaultTime);
            DateTime result;
            return DateTime.TryParse(node.InnerText, out result) ? result : DateTime.Parse(defaultTime);
        }

        public static XmlElement GetElement(XmlElement root, string nodeName)
        {
            return GetElement(root, nodeName, false);
        }

        public static XmlElement GetElement(XmlElement root, string nodeName, bool createIt)
        {
            if (root == null)
                return null;

            if (root.Name.Equals(nodeName))
                return root;

            // GetElementsByTagName searches all descendants, not just direct children.
            XmlNodeList list = root.GetElementsByTagName(nodeName);
            if (list.Count > 0)
            {
                return (XmlElement) list.Item(0);
            }
            if (!createIt)
                return null;
            XmlDocument doc = root.OwnerDocument;
            XmlElement element = doc.CreateElement("", nodeName, "");
            root.AppendChild(element);
            return element;
        }


        public static void AddElement(XmlDocument doc, XmlElement root, string name, string value)
        {
            // If the element already exists anywhere below root, its text is overwritten and it is
            // then moved to be the last child of root. A name equal to root's own adds a new child.
            XmlElement element = GetElement(root, name, true);
            if (element == root) element = doc.CreateElement(name);
            element.InnerText = value;
            root.AppendChild(element);
        }
    }
}
