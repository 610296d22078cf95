/*
 * Maps the XML reply of a container listing for XmlSerializer. It binds to the same
 * EnumerationResults root name as the blob listing, so the XML root alone does not tell the two
 * apart.
 */
using System;
using System.Xml.Serialization;

namespace Azure.StorageServices
{

	[Serializable]
	[XmlRoot("EnumerationResults")]
	public class ContainerResults
	{
		[XmlAttribute("ServiceEndpoint")]
		public string ServiceEndpoint;

		[XmlArray("Containers")]
		public Container[] Containers;
	}

	[Serializable]
	public class Container
	{
		public string Name;

		[XmlElement("Properties")]
		public ContainerProperties Properties;
	}

	[Serializable]
	public class ContainerProperties
	{
		/// <summary>
		/// A hyphenated element name can't be a field name, so it is mapped explicitly; the other
		/// fields bind by their own names.
		/// </summary>
		[XmlElement("Last-Modified")]
		public string LastModified;
		public string Etag;
		public string LeaseStatus;
		public string LeaseState;
	}
}
