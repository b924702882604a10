using System.Collections.Generic;
using System.Threading;

namespace Crawler
{
	/// <summary>
	/// Filter whose inputs and outputs run apart: a thread per input connector sets its input
	/// property, and a thread per output role waits on that role's signal, then reads its output
	/// property and produces it.
	/// </summary>
	public abstract class AsynchronousComplexFilter : SynchronousOutputFilter
	{
		private Dictionary<string, EventWaitHandle> signals = new Dictionary<string, EventWaitHandle>();

		/// <summary>
		/// The auto-reset signal that releases one read of the output property of a role.
		/// </summary>
		public EventWaitHandle GetItemAvailableSignal(string role)
		{
			role = CanonicalizeRole(role);
			lock (signals)
			{
				EventWaitHandle signal;
				if (!signals.TryGetValue(role, out signal))
				{
					signal = new AutoResetEvent(false);
					signals.Add(role, signal);
				}
				return signal;
			}
		}

		public EventWaitHandle GetItemAvailableSignal()
		{
			return GetItemAvailableSignal(DefaultRole);
		}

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
			foreach (string role in outputProperties.Keys)
			{
				StartThread(new ParameterizedThreadStart(ProduceOutput), role, role);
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
				inputProperties[(string)role].SetFieldOrPropertyValue(this, item);
			}
		}

		private void ProduceOutput(object role)
		{
			EventWaitHandle signal = GetItemAvailableSignal((string)role);
			IOutputConnector connector = GetOutputConnectorForRole((string)role);
			// Ends once the output connector shuts down, since nothing more can be produced.
			while (componentThreadState == ComponentThreadState.Running && !(connector != null && connector.ShuttingDown))
			{
				signal.WaitOne();
				if (componentThreadState == ComponentThreadState.Running)
					GetOutputProperty((string)role);
			}
		}
	}
}
