/*
 * Serializable property sheets that add read-only, categorized counters for display in a property
 * grid. Connector sheets get a bulk quantity, and component sheets get input and output connector
 * counts. ReadOnly only stops editing in the grid; the public setters let code still fill in the
 * values.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Crawler
{
	[Serializable]
	public class ConnectorPropertySheet: PropertySheet
	{
		int bulkQuantity;

		[Category("Slots and items")]
		[ReadOnly(true)]
		[Description("The number of items fed into or fetched from the connector when it is operated in bulk.")]
		public int BulkQuantity { get { return bulkQuantity; } set { bulkQuantity = value; } }
	}


	[Serializable]
	public class ComponentPropertySheet: PropertySheet
	{
		int inputConnectorCount;
		int outputConnectorCount;

		[Category("Connectors")]
		[ReadOnly(true)]
		[Description("The number of input connectors the component consumes items from.")]
		public int InputConnectorCount { get { return inputConnectorCount; } set { inputConnectorCount = value; } }

		[Category("Connectors")]
		[ReadOnly(true)]
		[Description("The number of output connectors the component feeds items to.")]
		public int OutputConnectorCount { get { return outputConnectorCount; } set { outputConnectorCount = value; } }
	}
}
