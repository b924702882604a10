/*
 * XML-serializable setup data: a binding that names its provider by URI, and the CrawlerSetup root
 * listing providers, connectors and components. ProviderBinding keeps one ExternalUri, exposed as
 * a string attribute for the serializer and as the typed ProviderUri, which serialization ignores.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Crawler
{
	[Serializable]
	public class ProviderBinding: BindingDescription
	{
		[XmlAttribute("provider", DataType = "anyURI")]
		public string Provider
		{
			// Returns null when no provider is set, so the serializer writes no attribute.
			get { return provider != null ? provider.ToString() : null; }
			set { provider = new ExternalUri(value); }
		}
		
		private ExternalUri provider;

		[XmlIgnore]
		public ExternalUri ProviderUri
		{
			get { return provider; }
			set { provider = value; }
		}
	}


	[Serializable]
	[XmlRoot("CrawlerSetup")]
	public class CrawlerSetupDescription
	{
		[XmlArray("Providers")]
		[XmlArrayItem("Provider", typeof (ProviderDescription))]
		public List<ProviderDescription> Providers = new List<ProviderDescription>();

		[XmlArray("Connectors")]
		[XmlArrayItem("Connector", typeof (ConnectorDescription))]
		public List<ConnectorDescription> Connectors = new List<ConnectorDescription>();

		[XmlArray("Components")]
		[XmlArrayItem("Component", typeof (ComponentDescription))]
		public List<ComponentDescription> Components = new List<ComponentDescription>();
	}
}
