/*
 * Reads XML or plain text from Unity Resources or from a file under the application data folder,
 * and deserializes XML strings into typed objects with XmlSerializer.
 */
namespace RESTClient
{
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using UnityEngine;

    public static class XmlHelper
    {
        public static XmlDocument LoadResourceDocument(string filename)
        {
            string xmlStr = LoadResourceText(filename);
            XmlDocument document = new XmlDocument();
            // With no resolver, the document never fetches external DTDs or entities referenced by
            // the XML.
            document.XmlResolver = null;
            document.LoadXml(xmlStr);
            return document;
        }

        public static string LoadResourceText(string filename)
        {
            // filename is a path inside a Resources folder without extension; if nothing is found
            // the cast yields null and reading text throws.
            TextAsset asset = (TextAsset)Resources.Load(filename);
            return asset.text;
        }

        public static string LoadAsset(string filepath, string extension = ".xml")
        {
            // Example: "Config/items" resolves to dataPath plus "Config/items.xml".
            string path = Path.Combine(Application.dataPath, filepath + extension);
            return File.ReadAllText(path);
        }

        public static T FromXml<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(xml);
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
