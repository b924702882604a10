using System;
using System.Collections.Generic;

namespace Crawler
{
	/// <summary>
	/// The topology as TopologyInformation.GetTopology hands it over Remoting: providers,
	/// connectors and components as nodes, their bindings as edges.
	/// </summary>
	[Serializable]
	public class AnnotatedGraph
	{
		private List<AnnotatedNode> nodes = new List<AnnotatedNode>();
		private List<AnnotatedEdge> edges = new List<AnnotatedEdge>();

		public List<AnnotatedNode> Nodes { get { return nodes; } }
		public List<AnnotatedEdge> Edges { get { return edges; } }
	}

	/// <summary>
	/// A named unit of the given kind (GenericProvider, IConnectorBase or GenericComponent) with
	/// its instance count and one annotation per instance.
	/// </summary>
	[Serializable]
	public class AnnotatedNode
	{
		private Type type;
		private string name;
		private int count;
		private List<GraphItemAnnotation> itemAnnotation = new List<GraphItemAnnotation>();

		public AnnotatedNode(Type type, string name, int count)
		{
			this.type = type;
			this.name = name;
			this.count = count;
		}

		public Type Type { get { return type; } }
		public string Name { get { return name; } }
		public int Count { get { return count; } }
		public List<GraphItemAnnotation> ItemAnnotation { get { return itemAnnotation; } }
	}

	[Serializable]
	public class AnnotatedEdge
	{
		private AnnotatedNode source;
		private AnnotatedNode target;

		public AnnotatedEdge(AnnotatedNode source, AnnotatedNode target)
		{
			this.source = source;
			this.target = target;
		}

		public AnnotatedNode Source { get { return source; } }
		public AnnotatedNode Target { get { return target; } }
	}

	[Serializable]
	public class GraphItemAnnotation
	{
		private PropertySheet properties;
		private Metrics metrics;

		public GraphItemAnnotation(PropertySheet properties, Metrics metrics)
		{
			this.properties = properties;
			this.metrics = metrics;
		}

		public PropertySheet Properties { get { return properties; } }
		public Metrics Metrics { get { return metrics; } }
	}
}
