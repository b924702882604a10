using System.Threading;

namespace Crawler
{
	/// <summary>
	/// Filter that consumes each input on its own thread but handles one item at a time: it sets
	/// the input property, then produces and clears the output properties.
	/// </summary>
	public abstract class SemiSynchronousComplexFilter : SynchronousOutputFilter
	{
		private object filterLock = new object();

		protected sealed override void Filter()
		{
		}

		protected override void Execute()
		{
			foreach (string role in inputConnectors.Keys)
			{
				if (inputProperties.ContainsKey(role))
					StartThread(new ParameterizedThreadStart(ConsumeInput), role, role);
			}
			foreach (Thread thread in threads.ToArray())
			{
				thread.Join();
			}
		}

		private void ConsumeInput(object role)
		{
			IInputConnector connector = inputConnectors[(string)role];
			object item;
			while (componentThreadState == ComponentThreadState.Running && connector.ConsumeObject(out item))
			{
				lock (filterLock)
				{
					inputProperties[(string)role].SetFieldOrPropertyValue(this, item);
					GetOutputProperties();
				}
			}
		}
	}
}
