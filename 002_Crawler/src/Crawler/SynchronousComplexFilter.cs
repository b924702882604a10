/*
 * Repeatedly reads one object from each input connector into its bound property, runs Filter, then
 * collects the outputs, until the thread leaves the Running state or a connector yields no object.
 */
using System.Collections.Generic;

namespace Crawler
{
	public abstract class SynchronousComplexFilter : SynchronousOutputFilter
	{
		protected override void Execute()
		{
			LogStatusMessage("Execution started.");

			bool consumeResult = inputProperties.Count == inputConnectors.Count;
			while (componentThreadState == ComponentThreadState.Running && consumeResult)
			{
				consumeResult = SetInputProperties();

				Filter();

				GetOutputProperties();
			}

			LogStatusMessage("Execution terminated.");
		}

		private bool SetInputProperties()
		{
			bool consumeResult = true;
			foreach (KeyValuePair<string, IInputConnector> connectorEntry in inputConnectors)
			{
				string name = connectorEntry.Key;
				IInputConnector connector = connectorEntry.Value;

				object obj;
				// A false result sticks once any connector fails, but that pass still runs Filter
				// and GetOutputProperties before the loop ends.
				consumeResult = (connector.ConsumeObject(out obj)) ? consumeResult : false;

				inputProperties[name].SetFieldOrPropertyValue(this, obj);
			}
			return consumeResult;
		}
	}
}
