/*
 * Threaded component base whose Execute loop asks the subclass for an item and pushes it to the
 * bound output connector. It stops when the connector returns false or when the component has
 * stopped running by the time Produce returns.
 */
namespace Crawler
{
	public abstract class SimpleProducer<T>: GenericThreadedComponent
	{
		IOutputConnector<T> queue;
		
		protected abstract T Produce();

		public SimpleProducer() { }

		public SimpleProducer(IOutputConnector<T> connector)
		{
			SinkConnector = connector;
		}

		public void BindConnector(string role, IOutputConnector connector)
		{
			SinkConnector = (IOutputConnector<T>) connector;
		}

		[OutputConnectorBindingProperty]
		public IOutputConnector<T> SinkConnector
		{
			set { queue = value; }
		}

		protected override void Execute()
		{
			bool producing = false;
			do
			{
				T item = Produce();
				// An item produced after the state has left Running is discarded, not pushed.
				if (componentThreadState == ComponentThreadState.Running)
					producing = queue.Produce(item);
				else
					return;
			}
			while (producing);
		}
	}
}
