using System.Collections.Generic;

namespace Crawler
{
	/// <summary>
	/// Consumes one item at a time and produces each item that Filter makes of it.
	/// </summary>
	public abstract class SimpleFilter<TIn, TOut> : GenericThreadedComponent
	{
		IInputConnector<TIn> source;
		IOutputConnector<TOut> sink;

		protected abstract IList<TOut> Filter(TIn data);

		[InputConnectorBindingProperty]
		public IInputConnector<TIn> SourceConnector
		{
			set { source = value; }
		}

		[OutputConnectorBindingProperty]
		public IOutputConnector<TOut> SinkConnector
		{
			set { sink = value; }
		}

		protected override void Execute()
		{
			TIn data;
			while (componentThreadState == ComponentThreadState.Running && source.Consume(out data))
			{
				foreach (TOut item in Filter(data))
				{
					if (!sink.Produce(item))
						return;
				}
			}
		}
	}
}
