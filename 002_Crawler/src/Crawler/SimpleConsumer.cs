/*
 * Threaded component base that pulls one item at a time from its bound input connector and passes
 * it to the subclass's Consume. It stops when the connector reports false or the component stops
 * running.
 */
namespace Crawler
{
	public abstract class SimpleConsumer<T>: GenericThreadedComponent
	{
		IInputConnector<T> queue;

		protected abstract void Consume(T data);

		public SimpleConsumer(IInputConnector<T> connector)
		{
			SourceConnector = connector;
		}

		public SimpleConsumer() { }

		public void BindConnector(string role, IInputConnector inputConnector)
		{
			SourceConnector = (IInputConnector<T>) inputConnector;
		}

		[InputConnectorBindingProperty]
		public IInputConnector<T> SourceConnector
		{
			set { queue = value; }
		}

		protected override void Execute()
		{
			bool retrieving;

			do
			{
				T data;
				retrieving = queue.Consume(out data);
				// The item from the final, false-returning call is still passed to Consume before
				// the loop ends.
				Consume(data);
				retrieving = componentThreadState == ComponentThreadState.Running && retrieving;
			} while (retrieving);
		}
	}
}
