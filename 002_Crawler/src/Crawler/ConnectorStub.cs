/*
 * A named output connector that hands each synchronous produce call on to every connector in its
 * inner list. It reports success only when all of them accept the item, and it passes a shutdown
 * on to all of them. It has no metrics and never reports shutting down or exiting. Its property
 * sheet carries only the name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Crawler;

namespace Crawler
{
	internal class ConnectorStub<T>: IOutputConnector<T>
	{
		string name;

		public bool ShuttingDown { get { return false; } }
		public bool Exiting { get { return false; } }

	
		/// <summary>
		/// Replaceable through InnerConnectors. An empty list makes both produce methods return
		/// true without doing anything.
		/// </summary>
		IList<IOutputConnector<T>> innerConnectors = new List<IOutputConnector<T>>();

		public ConnectorStub(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public PropertySheet Properties
		{
			get
			{
				// A fresh sheet is built on every read, and the setter discards its value, so
				// edits to a returned sheet are not kept.
				PropertySheet properties = new PropertySheet();
				properties.Name = name;
				return properties;
			}
			set { }
		}

		public Metrics Metrics
		{
			get { return null; }
		}

		public IList<IOutputConnector<T>> InnerConnectors
		{
			get { return innerConnectors; }
			set { innerConnectors = value; }
		}

		#region IOutputConnector implementation

		public bool ProduceObject(object item)
		{
			// Starts at true so that no inner connectors means success. The non-short-circuit &=
			// still delivers the item to every connector after one refuses it: results true,
			// false, true give false.
			bool result = true;
			foreach (IOutputConnector<T> connector in innerConnectors)
				result &= connector.ProduceObject(item);
			return result;
		}

		public bool Produce(T item)
		{
			bool result = true;
			foreach (IOutputConnector<T> connector in innerConnectors)
				result &= connector.Produce(item);
			return result;
		}
	
		public void ProduceAsynchronously(T item, ConnectorProduceCallback<T> hook)			{ throw new NotImplementedException(); }
		public void ProduceObjectAsynchronously(Object item, ConnectorProduceObjectCallback hook)	{ throw new NotImplementedException(); }
		public bool BulkProduce(IEnumerable<T> items)				{ throw new NotImplementedException(); }
		public bool BulkProduceObject(IEnumerable items)					{ throw new NotImplementedException(); }
		public void Shutdown()
		{
			foreach (IOutputConnector<T> connector in innerConnectors)
				connector.Shutdown();
		}

		public event ConnectorProduceEventHandler<T> ItemProduced;
		public event ConnectorBulkProduceEventHandler<T> ItemsProduced;
		#endregion
	}
}
