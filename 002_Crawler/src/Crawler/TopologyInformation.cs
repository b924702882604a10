/*
 * Exposes the crawler topology of the CrawlerManager singleton to remote callers as a
 * MarshalByRefObject. It offers property sheets, metrics and instance counts looked up by a type
 * key, an identifier and an instance index, and an AnnotatedGraph of providers, connectors and
 * components with their edges. The type argument must be exactly typeof(GenericProvider),
 * typeof(IConnectorBase) or typeof(GenericComponent); any other type, a subclass included, matches
 * no branch. Providers and connectors resolve to their first registered value, so the instance
 * index only selects among components, which are looked up in FlatComponents.
 */
using System;
using System.Collections.Generic;

namespace Crawler
{
	public class TopologyInformation : MarshalByRefObject
	{
		// get property sheets for components

		public PropertySheet GetPropertySheet(Type type, string identifier, int instance)
		{
			if (type == typeof(GenericProvider))
			{
				GenericProvider provider;
				if (topology.Providers.TryGetFirstValue(identifier, out provider))
				{
					return provider.Properties;
				}
			}
			else if (type == typeof(IConnectorBase))
			{
				IConnectorBase connector;
				if (topology.Connectors.TryGetFirstValue(identifier, out connector))
				{
					return connector.Properties;
				}
			}
			else if (type == typeof(GenericComponent))
			{
				List<GenericComponent> component;
				// The Count > instance check bounds the index from above: with two components
				// under the identifier, instances 0 and 1 return their sheets, while instance 2
				// returns null.
				if (topology.FlatComponents.TryGetAllValues(identifier, out component) && component.Count > instance)
				{
					return component[instance].Properties;
				}
			}
			return null;
		}

		/// <summary>
		/// An unknown identifier or an out-of-range instance leaves the topology unchanged, and the
		/// caller gets no signal that nothing was set.
		/// </summary>
		public void SetPropertySheet(Type type, string identifier, int instance, PropertySheet sheet)
		{
			if (type == typeof(GenericProvider))
			{
				GenericProvider provider;
				if (topology.Providers.TryGetFirstValue(identifier, out provider))
				{
					provider.Properties = sheet;
				}
			}
			else if (type == typeof(IConnectorBase))
			{
				IConnectorBase connector;
				if (topology.Connectors.TryGetFirstValue(identifier, out connector))
				{
					connector.Properties = sheet;
				}
			}
			else if (type == typeof(GenericComponent))
			{
				List<GenericComponent> component;
				if (topology.FlatComponents.TryGetAllValues(identifier, out component) && component.Count > instance)
				{
					component[instance].Properties = sheet;
				}
			}
		}

		// get metrics objects for components

		public Metrics GetMetrics(Type type, string identifier, int instance)
		{
			if (type == typeof(GenericProvider))
			{
				GenericProvider provider;
				if (topology.Providers.TryGetFirstValue(identifier, out provider))
				{
					return provider.Metrics;
				}
			}
			else if (type == typeof(IConnectorBase))
			{
				IConnectorBase connector;
				if (topology.Connectors.TryGetFirstValue(identifier, out connector))
				{
					return connector.Metrics;
				}
			}
			else if (type == typeof(GenericComponent))
			{
				List<GenericComponent> component;
				if (topology.FlatComponents.TryGetAllValues(identifier, out component) && component.Count > instance)
				{
					return component[instance].Metrics;
				}
			}
			return null;
		}

		/// <summary>
		/// Any type key other than the three matched types yields 0.
		/// </summary>
		public int GetInstanceCount(Type type, string identifier)
		{
			if (type == typeof(GenericProvider))
			{
				return topology.Providers.GetValueCount(identifier);
			}
			else if (type == typeof(IConnectorBase))
			{
				return topology.Connectors.GetValueCount(identifier);
			}
			else if (type == typeof(GenericComponent))
			{
				return topology.FlatComponents.GetValueCount(identifier);
			}
			return 0;
		}

		//
		// graph-based processor and data flow representation
		//

		private List<AnnotatedEdge> GetProviderEdges(GenericBase unit, AnnotatedNode source)
		{
			List<AnnotatedEdge> edges = new List<AnnotatedEdge>();
			// The found set removes duplicates by provider name, so a unit that uses two instances
			// of one provider gets a single edge. That edge's target node carries the total
			// instance count registered in the topology.
			Set<string> found = new Set<string>();
			foreach (GenericProvider provider in unit.GetProviders())
			{
				string name = provider.Name;
				if (!found.Contains(name))
				{
					int valueCount = topology.Providers.GetValueCount(name);
					AnnotatedNode target = new AnnotatedNode(typeof(GenericProvider), name, valueCount);
					edges.Add(new AnnotatedEdge(source, target));
					found.Add(name);
				}
			}
			return edges;
		}

		private List<AnnotatedEdge> GetConnectorEdges(GenericComponent component, AnnotatedNode node)
		{
			List<AnnotatedEdge> edges = new List<AnnotatedEdge>();
			foreach (IInputConnector connector in component.GetInputConnectors())
			{
				// The connector nodes built here are new objects with a count of 1, separate from
				// the annotated nodes that GetTopology adds. Input edges run from the connector to
				// the component, and output edges run from the component to the connector.
				AnnotatedNode source = new AnnotatedNode(typeof(IConnectorBase), connector.Name, 1);
				edges.Add(new AnnotatedEdge(source, node));
			}
			foreach (IOutputConnector connector in component.GetOutputConnectors())
			{
				AnnotatedNode target = new AnnotatedNode(typeof(IConnectorBase), connector.Name, 1);
				edges.Add(new AnnotatedEdge(node, target));
			}
			return edges;
		}

		public AnnotatedGraph GetTopology()
		{
			AnnotatedGraph graph = new AnnotatedGraph();
			List<AnnotatedNode> nodes = graph.Nodes;
			List<AnnotatedEdge> edges = graph.Edges;

			foreach (KeyValuePair<string, List<GenericProvider>> providers in topology.Providers)
			{
				AnnotatedNode provider = new AnnotatedNode(typeof(GenericProvider), providers.Key, providers.Value.Count);
				nodes.Add(provider);
				foreach (GenericProvider instance in providers.Value)
				{
					provider.ItemAnnotation.Add(new GraphItemAnnotation(instance.Properties, instance.Metrics));
				}
				// Edges are derived only from the first instance under each key; the other
				// instances add annotations but no edges.
				edges.AddRange(GetProviderEdges(providers.Value[0], provider));
			}

			foreach (KeyValuePair<string, List<IConnectorBase>> connectors in topology.Connectors)
			{
				AnnotatedNode connector = new AnnotatedNode(typeof(IConnectorBase), connectors.Key, connectors.Value.Count);
				foreach (IConnectorBase instance in connectors.Value)
				{
					connector.ItemAnnotation.Add(new GraphItemAnnotation(instance.Properties, instance.Metrics));
				}
				nodes.Add(connector);
			}

			// Components are iterated from topology.Components, not FlatComponents. The embedded
			// components of the first instance become separate nodes with a count of 1, each
			// linked by an edge from its parent node.
			foreach (KeyValuePair<string, List<GenericComponent>> components in topology.Components)
			{
				AnnotatedNode component = new AnnotatedNode(typeof(GenericComponent), components.Key, components.Value.Count);
				nodes.Add(component);
				foreach (GenericComponent instance in components.Value)
				{
					component.ItemAnnotation.Add(new GraphItemAnnotation(instance.Properties, instance.Metrics));
				}
				edges.AddRange(GetProviderEdges(components.Value[0], component));
				edges.AddRange(GetConnectorEdges(components.Value[0], component));
				foreach (GenericComponent instance in components.Value[0].EmbeddedComponents)
				{
					AnnotatedNode embeddedComponent = new AnnotatedNode(typeof(GenericComponent), instance.Name, 1);
					nodes.Add(embeddedComponent);
					embeddedComponent.ItemAnnotation.Add(new GraphItemAnnotation(instance.Properties, instance.Metrics));
					edges.Add(new AnnotatedEdge(component, embeddedComponent));
				}
			}

			return graph;
		}

		/// <summary>
		/// Obtains the CrawlerManager singleton and stores it such that topology objects can be cached.
		/// Note that calls to components are made to manager objects (singletons). When these objects
		/// are reinitialized (upon deserialization), the cached object will not be usable!
		/// </summary>
		private Topology topology = CrawlerManager.Instance.Topology;

		/// <summary>
		/// MarshalByRefObject object lifetime service routine.
		/// </summary>
		/// <returns>Null.</returns>
		public override object InitializeLifetimeService()
		{
			// A null lease gives this remoted object an unlimited lifetime, so it is not collected
			// while clients hold a proxy to it.
			return null;
		}
	}
}
