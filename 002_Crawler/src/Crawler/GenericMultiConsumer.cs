using System.Collections.Generic;

namespace Crawler
{
    /// <summary>
    /// Base class for multi-source consuming agents. Supports simultaneous asynchronous consumption, if such a
    /// connector is present. The input connection role must be registered via AddInputConnector.
    /// </summary>
    /// <typeparam name="T">Payload type.</typeparam>
    public abstract class GenericMultiConsumer<T> : GenericThreadedComponent
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GenericMultiConsumer()
        {
        }

        /// <summary>
        /// Consumes input data.
        /// </summary>
        /// <param name="data">Data.</param>
        protected abstract void Consume(T data);

        /// <summary>
        /// Adds a dynamically obtained input connector to the battery. The method must be called in all
        /// cases where a run-time connected connector is used. It is not necessary to remove the connector
        /// if it is only used for asynchronous operation and terminates on its own.
        /// </summary>
        /// <param name="role">Connection role.</param>
        /// <param name="connector">Connector.</param>
        public void AddInputConnector(string role, IInputConnector connector)
        {
            // Throws if the role is already registered, as the underlying collection is keyed by
            // role.
            inputConnectors.Add(role, connector);
        }

        /// <summary>
        /// Set of connectors that actively produce data, i.e., connectors which have running asynchronous consumption
        /// request paths.
        /// </summary>
        IList<IInputConnector<T>> activeConnectors = new List<IInputConnector<T>>();

        /// <summary>
        /// The consumer function that serializes a data chunk on a connector.
        /// </summary>
        /// <param name="connector">Connection object.</param>
        /// <param name="item">Data item.</param>
        private void Consume(IInputConnector<T> connector, T item)
        {
            Consume(item);
            // A connector that is exiting or shutting down is dropped from the active set and not
            // re-armed.
            if (connector.Exiting || connector.ShuttingDown)
            {
                lock (activeConnectors)
                {
                    activeConnectors.Remove(connector);
                }
            }
            else if (componentThreadState == ComponentThreadState.Running)
            {
                // When the component has stopped, the connector is neither re-armed nor removed
                // from the active set.
                connector.ConsumeAsynchronously(new ConnectorConsumeCallback<T>(Consume));
            }
        }

        /// <summary>
        /// Primary execution code.
        /// </summary>
        protected override void Execute()
        {
            // Returns immediately after arming each connector; consumption continues on connector
            // callbacks, so Consume may run concurrently for different connectors.
            lock (activeConnectors)
            {
                // A restart arms every connector anew, so entries left from the last run go.
                activeConnectors.Clear();
                foreach (IInputConnector<T> connector in GetInputConnectors())
                {
                    activeConnectors.Add(connector);
                    connector.ConsumeAsynchronously(new ConnectorConsumeCallback<T>(Consume));
                }
            }
        }
    }
}
