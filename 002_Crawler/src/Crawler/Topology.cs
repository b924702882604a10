/*
 * Reads a setup file into a CrawlerSetupDescription, then builds providers, connectors and
 * components from it by reflection and indexes each by its setup identifier. Import and
 * InstantiateAndBind are separate calls. Start only reaches components that InstantiateAndBind has
 * already added. Each phase opens a logged init step, and a failure closes it with false and
 * rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Crawler
{
	/// <summary>
	/// The providers, connectors and components of a process, built from a setup file and indexed
	/// by name.
	/// </summary>
	public class Topology
	{
		/// <summary>
		/// Several objects can share one key, since every instance of a component is added under
		/// the same identifier. Find always takes the first value for a name.
		/// </summary>
		private MultiDictionary<string, GenericProvider> providers = new MultiDictionary<string, GenericProvider>();
		private MultiDictionary<string, IConnectorBase> connectors = new MultiDictionary<string, IConnectorBase>();
		private MultiDictionary<string, GenericComponent> components = new MultiDictionary<string, GenericComponent>();
		/// <summary>
		/// Holds every top-level component under its setup identifier and every embedded one under
		/// its own Name. Components holds only the top-level ones.
		/// </summary>
		private MultiDictionary<string, GenericComponent> flatComponents = new MultiDictionary<string, GenericComponent>();

		public MultiDictionary<string, GenericProvider> Providers { get { return providers; } }
		public MultiDictionary<string, IConnectorBase> Connectors { get { return connectors; } }
		public MultiDictionary<string, GenericComponent> Components { get { return components; } }

		/// <summary>
		/// Components together with their embedded components.
		/// </summary>
		public MultiDictionary<string, GenericComponent> FlatComponents { get { return flatComponents; } }

		/// <summary>
		/// Prohibiting DTDs makes a DOCTYPE in the file an error. The null resolver stops the
		/// reader from fetching anything outside the file.
		/// </summary>
		public CrawlerSetupDescription Import(string filename)
		{
			Logging.WriteInitBegin("Importing setup...");
			XmlSerializer deserializer = new XmlSerializer(typeof(CrawlerSetupDescription));
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;

			CrawlerSetupDescription setup;
			try
			{
				using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
				using (XmlReader reader = XmlReader.Create(stream, settings))
				{
					setup = (CrawlerSetupDescription) deserializer.Deserialize(reader);
				}
			}
			catch (Exception)
			{
				Logging.WriteInitEnd(false);
				throw;
			}
			Logging.WriteInitEnd(true);
			return setup;
		}

		/// <summary>
		/// The order matters. Components look up both providers and connectors through Find, which
		/// throws CrawlerException for any name not yet added.
		/// </summary>
		public void InstantiateAndBind(CrawlerSetupDescription setup)
		{
			try
			{
				InstantiateProviders(setup);
				InstantiateConnectors(setup);
				InstantiateComponents(setup);
			}
			catch (Exception)
			{
				Logging.WriteInitEnd(false);
				throw;
			}
		}

		private void InstantiateProviders(CrawlerSetupDescription setup)
		{
			Logging.WriteInitBegin("Instantiating providers...");
			foreach (ProviderDescription description in setup.Providers)
			{
				// Items are applied before the provider is bound or initialized, so Initialize
				// sees the configured properties.
				GenericProvider provider = (GenericProvider) CreateInstance(description.TypeName);
				provider.FrameworkInternalName = description.Identifier;
				provider.ConnectionString = description.ConnectionString;
				ApplyItems(provider, description.Items);
				providers.Add(description.Identifier, provider);
			}
			// Once all exist, each provider is bound to the providers it names and initialized,
			// in the order of the setup.
			foreach (ProviderDescription description in setup.Providers)
			{
				// Bindings wait for this second pass, so a provider can name one defined later in
				// the setup.
				GenericProvider provider = Find(providers, description.Identifier);
				BindProviders(provider, description.Providers);
				provider.Initialize();
			}
			Logging.WriteInitEnd(true);
		}

		private void InstantiateConnectors(CrawlerSetupDescription setup)
		{
			Logging.WriteInitBegin("Instantiating connectors...");
			foreach (ConnectorDescription description in setup.Connectors)
			{
				// Closes Connector<> over the item type from the setup, then calls the constructor
				// that matches the identifier and capacity arguments.
				Type connectorType = typeof(Connector<>).MakeGenericType(description.ItemType);
				IConnectorBase connector = (IConnectorBase) Activator.CreateInstance(connectorType, description.Identifier, description.Capacity);
				ApplyItems(connector, description.Items);
				connectors.Add(description.Identifier, connector);
			}
			Logging.WriteInitEnd(true);
		}

		private void InstantiateComponents(CrawlerSetupDescription setup)
		{
			Logging.WriteInitBegin("Instantiating components...");
			foreach (ComponentDescription description in setup.Components)
			{
				// An InstanceCount of 0 or less creates nothing. With instances=3 and one Input
				// binding, three components share that one connector.
				for (int instance = 0; instance < description.InstanceCount; instance++)
				{
					GenericComponent component = (GenericComponent) CreateInstance(description.TypeName);
					component.FrameworkInternalName = description.Identifier;
					// Embedded fields are filled before items, bindings and Initialize run on the
					// component.
					CreateEmbeddedComponents(component);
					ApplyItems(component, description.Items);

					BindProviders(component, description.Providers);
					foreach (ConnectorBinding binding in description.Inputs)
					{
						// A reference: URI is resolved to a connector of this process. Any other
						// address is only registered with the component here.
						if (binding.ConnectorUri.Local)
							component.BindInputConnector((IInputConnector) Find(connectors, binding.ConnectorUri.LocalName), binding.Role);
						else
							component.RegisterRemoteInputConnector(binding.ConnectorUri, binding.Role);
					}
					foreach (ConnectorBinding binding in description.Outputs)
					{
						if (binding.ConnectorUri.Local)
							component.BindOutputConnector((IOutputConnector) Find(connectors, binding.ConnectorUri.LocalName), binding.Role);
						else
							component.RegisterRemoteOutputConnector(binding.ConnectorUri, binding.Role);
					}

					// Initialize runs once every binding is in place.
					component.Initialize();
					components.Add(description.Identifier, component);
					flatComponents.Add(description.Identifier, component);
					// Embedded components go into the flat index only, so Start does not start
					// them directly.
					foreach (GenericComponent embedded in component.EmbeddedComponents)
						flatComponents.Add(embedded.Name, embedded);
				}
			}
			Logging.WriteInitEnd(true);
		}

		public void Start()
		{
			Logging.WriteInitBegin("Starting components...");
			foreach (KeyValuePair<string, List<GenericComponent>> entry in components)
				foreach (GenericComponent component in entry.Value)
					component.Start();
			Logging.WriteInitEnd(true);
		}

		private static object CreateInstance(string typeName)
		{
			// Passing true allows a non-public parameterless constructor.
			return Activator.CreateInstance(ReflectionServices.GetType(typeName), true);
		}

		private void BindProviders(GenericBase unit, List<ProviderBinding> bindings)
		{
			foreach (ProviderBinding binding in bindings)
			{
				// Only local providers can be bound, so a remote address fails the whole setup.
				if (!binding.ProviderUri.Local)
					throw new CrawlerException(string.Format("Remote provider {0} is not supported.", binding.Provider));
				unit.BindProvider(Find(providers, binding.ProviderUri.LocalName), binding.Role);
			}
		}

		private static void ApplyItems(object target, List<PropertyItem> items)
		{
			foreach (PropertyItem item in items)
				item.Apply(target);
		}

		private static T Find<T>(MultiDictionary<string, T> map, string name)
		{
			T value;
			// The exception names the missing identifier, so a misspelled binding shows in the
			// log.
			if (!map.TryGetFirstValue(name, out value))
				throw new CrawlerException(string.Format("The setup names {0}, which it does not define.", name));
			return value;
		}

		/// <summary>
		/// Fields marked [EmbeddedComponent] that are still null, in the class and its bases, get an
		/// instance of their type, which joins the component's embedded components.
		/// </summary>
		private static void CreateEmbeddedComponents(GenericComponent component)
		{
			// Walking the base types with DeclaredOnly also reaches private fields declared in
			// base classes, and each class is visited once.
			for (Type type = component.GetType(); type != typeof(object); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					// A field that is already set, for example by a constructor, is left alone and
					// is not added to EmbeddedComponents.
					if (field.IsDefined(typeof(EmbeddedComponentAttribute), false) && field.GetValue(component) == null)
					{
						// The field's declared type must be concrete and have a parameterless
						// constructor.
						GenericComponent embedded = (GenericComponent) Activator.CreateInstance(field.FieldType, true);
						field.SetValue(component, embedded);
						component.EmbeddedComponents.Add(embedded);
					}
				}
			}
		}
	}
}
