/*
 * Holds a search engine's name and URL, which XmlSerializer writes and reads as the Name and Url
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace Explorer
{
    [Serializable()]
    public class SearchEngineUrl
    {
        private string name;

        [XmlAttribute("Name")]
        public string Name
        {
          get { return name; }
          set { name = value; }
        }

        private string url;

        [XmlAttribute("Url")]
        public string Url
        {
          get { return url; }
          set { url = value; }
        }

    }
}
