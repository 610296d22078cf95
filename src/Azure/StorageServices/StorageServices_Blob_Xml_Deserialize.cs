/*
 * Maps the XML reply of a blob listing for XmlSerializer: the EnumerationResults root with its
 * endpoint and container attributes, and each listed blob's name and properties.
 */
using System;
using System.Xml.Serialization;

namespace Azure.StorageServices
{
	[Serializable]
	[XmlRoot("EnumerationResults")]
	public class BlobResults
	{
		[XmlAttribute("ServiceEndpoint")]
		public string ServiceEndpoint;

		[XmlAttribute("ContainerName")]
		public string ContainerName;

		[XmlArray("Blobs")]
		public Blob[] Blobs;
	}

	[Serializable]
	public class Blob
	{
		public string Name;
		
		[XmlElement("Properties")]
		public BlobProperties Properties;
	}
}
