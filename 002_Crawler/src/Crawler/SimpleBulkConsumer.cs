using System;

namespace Crawler
{
    /// <summary>
    /// This abstract class implements a simple consumer algorithm, which receives
    /// objects in bulk from an input queue, and calls the Consume method with the
    /// objects.
    /// </summary>
    /// <typeparam name="T">Type of objects the consumer naturally consumes.</typeparam>
    public abstract class SimpleBulkConsumer<T> :GenericThreadedComponent
    {
        /// <summary>
        /// Must be set through the constructor or SourceConnector before Execute runs, which calls
        /// it directly.
        /// </summary>
        IInputConnector<T> queue;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleBulkConsumer{T}"/> class with the specified connector.
        /// </summary>
        /// <param name="connector">Connector.</param>
        public SimpleBulkConsumer(IInputConnector<T> connector)
        {
            SourceConnector = connector;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleBulkConsumer{T}"/> class.
        /// </summary>
        public SimpleBulkConsumer()
        {
        }
        /// <summary>
        /// Source connector property.
        /// </summary>
        /// <value>The source connector.</value>
        [InputConnectorBindingProperty]
        public IInputConnector<T> SourceConnector
        {
            // Write-only: the binding sets it and nothing reads it back.
            set
            {
                this.queue = value;
            }
        }

        /// <summary>
        /// Polls the buffer continuously, and calls <see cref="Consume"/> method.
        /// </summary>
        protected override void Execute()
        {
            bool loop;
            do
            {
                T[] items;
                // Consume runs even when BulkConsume returns false, so it must accept whatever
                // that last call leaves in items.
                bool status = queue.BulkConsume(out items);
                Consume(items);
                // State is checked after each batch, so a batch already taken is consumed before
                // stopping.
                loop = (componentThreadState == ComponentThreadState.Running) && status;
            }  while (loop);
        }

        /// <summary>
        /// Processes bulk of objects read from the input queue.
        /// </summary>
        /// <param name="items">Objects received from the input queue.</param>
        protected abstract void Consume(T[] items);
    }
}
