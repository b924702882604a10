using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace Crawler
{
	/// <summary>
	/// A named value from the setup file, assigned to the property of that name on a provider,
	/// connector or component after conversion to the property's type.
	/// </summary>
	[Serializable]
	public class PropertyItem
	{
		private string name;
		private string value;

		[XmlAttribute("name")]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlAttribute("value")]
		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public void Apply(object target)
		{
			PropertyInfo property;
			try
			{
				property = ReflectionServices.GetProperty(target.GetType(), name);
			}
			catch (MissingMemberException e)
			{
				throw new CrawlerException(string.Format("{0} has no property {1}.", target.GetType(), name), e);
			}
			object converted = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value);
			property.SetValue(target, converted, null);
		}
	}

	/// <summary>
	/// Base of the bindings of a component; the role is null for the default role.
	/// </summary>
	[Serializable]
	public class BindingDescription
	{
		private string role;

		[XmlAttribute("role")]
		public string Role
		{
			get { return role; }
			set { role = value; }
		}
	}

	/// <summary>
	/// Binds a component role to a connector: reference:name for a local connector, any other
	/// address (tcp://host:port/...) for a remote one.
	/// </summary>
	[Serializable]
	public class ConnectorBinding : BindingDescription
	{
		private ExternalUri connector;

		[XmlAttribute("connector", DataType = "anyURI")]
		public string Connector
		{
			get { return connector != null ? connector.ToString() : null; }
			set { connector = new ExternalUri(value); }
		}

		[XmlIgnore]
		public ExternalUri ConnectorUri
		{
			get { return connector; }
			set { connector = value; }
		}
	}

	[Serializable]
	public class ProviderDescription
	{
		private string id;
		private string typeName;
		private string connectionString;
		private List<PropertyItem> items = new List<PropertyItem>();
		private List<ProviderBinding> providers = new List<ProviderBinding>();

		[XmlAttribute("id")]
		public string Identifier
		{
			get { return id; }
			set { id = value; }
		}

		[XmlAttribute("type")]
		public string TypeName
		{
			get { return typeName; }
			set { typeName = value; }
		}

		[XmlAttribute("connectionString")]
		public string ConnectionString
		{
			get { return connectionString; }
			set { connectionString = value; }
		}

		[XmlElement("Item")]
		public List<PropertyItem> Items
		{
			get { return items; }
		}

		/// <summary>
		/// The providers this provider draws on.
		/// </summary>
		[XmlElement("Provider")]
		public List<ProviderBinding> Providers
		{
			get { return providers; }
		}
	}

	[Serializable]
	public class ComponentDescription
	{
		private string id;
		private string typeName;
		private int instances = 1;
		private List<PropertyItem> items = new List<PropertyItem>();
		private List<ConnectorBinding> inputs = new List<ConnectorBinding>();
		private List<ConnectorBinding> outputs = new List<ConnectorBinding>();
		private List<ProviderBinding> providers = new List<ProviderBinding>();

		[XmlAttribute("id")]
		public string Identifier
		{
			get { return id; }
			set { id = value; }
		}

		[XmlAttribute("type")]
		public string TypeName
		{
			get { return typeName; }
			set { typeName = value; }
		}

		[XmlAttribute("instances")]
		public int InstanceCount
		{
			get { return instances; }
			set { instances = value; }
		}

		[XmlElement("Item")]
		public List<PropertyItem> Items
		{
			get { return items; }
		}

		[XmlElement("Input")]
		public List<ConnectorBinding> Inputs
		{
			get { return inputs; }
		}

		[XmlElement("Output")]
		public List<ConnectorBinding> Outputs
		{
			get { return outputs; }
		}

		[XmlElement("Provider")]
		public List<ProviderBinding> Providers
		{
			get { return providers; }
		}
	}
}
