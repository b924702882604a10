/*
 * Passes each item straight to the given output connector on the caller's thread and ignores the
 * connector's result.
 */
namespace Crawler
{
	public class GenericUnthreadedProducer<T>
	{
		IOutputConnector<T> queue;

		public GenericUnthreadedProducer(IOutputConnector<T> connector)
		{
			queue = connector;
		}

		public void Produce(T item)
		{
			queue.Produce(item);
		}
	}
}
