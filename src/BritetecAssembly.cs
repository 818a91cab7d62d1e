/*
 * Describes one installed assembly (name, versions, install folder and last update time) and
 * converts it to and from a small XML document. FileHelper builds one of these for each XML file
 * in a location folder, and UpdateHelper uses Location as the folder it backs up and restores.
 */
using System;
using System.Xml;

namespace Britetec.Utilities
{
    public class BritetecAssembly
    {
        public string Name { get; set; }

        public string CurrentVersion { get; set; }

        public string NextVersion { get; set; }

        public string Location { get; set; }

        public DateTime LastUpdate { get; set; }

        public BritetecAssembly()
        {
            
        }

        public BritetecAssembly(string xmlData)
        {
            // External entity resolution is turned off before parsing, so the text is read as it
            // stands and no referenced resources are fetched.
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xmlData);

            var element = XmlUtils.GetElement(doc.DocumentElement, "Assembly");

            Name = XmlUtils.GetElementValue(element, "name");
            CurrentVersion = XmlUtils.GetElementValue(element, "currentVersion");
            Location = XmlUtils.GetElementValue(element, "location");
            // A leading file:\ prefix is removed so Location is a plain path; for example,
            // file:\C:\App becomes C:\App.
            if (Location.StartsWith(@"file:\")) Location = Location.Remove(0, @"file:\".Length);
            LastUpdate = XmlUtils.GetElementTime(element, "lastUpdate", "11:30");
        }
        
        public string Serialize()
        {
            var doc = new XmlDocument();
            var element = doc.CreateElement("Assembly");
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
            doc.AppendChild(element);
            XmlUtils.AddElement(doc, element, "name", Name);
            XmlUtils.AddElement(doc, element, "currentVersion", CurrentVersion);
            XmlUtils.AddElement(doc, element, "location", Location);
            XmlUtils.AddElement(doc, element, "lastUpdate", LastUpdate.ToString());

            return doc.OuterXml;
        }
    }
}
