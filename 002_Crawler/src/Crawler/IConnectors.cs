namespace Crawler
{
    /// <summary>
    /// Event handlers take the untyped connector; the callbacks below take the typed one.
    /// </summary>
    public delegate void ConnectorConsumeEventHandler<T>(IInputConnector connector, T item);
    public delegate void ConnectorBulkConsumeEventHandler<T>(IInputConnector connector, System.Collections.Generic.IEnumerable<T> items);
    public delegate void ConnectorProduceEventHandler<T>(IOutputConnector connector, T item);
    public delegate void ConnectorBulkProduceEventHandler<T>(IOutputConnector connector, System.Collections.Generic.IEnumerable<T> items);

    public delegate void ConnectorConsumeCallback<T>(IInputConnector<T> connector, T item);
    /// <summary>
    /// The Object variants serve callers that do not know the connector's item type.
    /// </summary>
    public delegate void ConnectorConsumeObjectCallback(IInputConnector connector, object item);
    public delegate void ConnectorProduceCallback<T>(IOutputConnector<T> connector, T item);
    public delegate void ConnectorProduceObjectCallback(IOutputConnector connector, object item);

    /// <summary>Members shared by all connectors</summary>
    public interface IConnectorBase
    {
        /// <summary>If a connector has a name, it is indexed in a list of all names and
        /// should be used for system queries</summary>
        string Name
        {
            get;
        }

        void Shutdown();

        bool ShuttingDown { get; }

        bool Exiting { get; }

        PropertySheet Properties { get; set; }

        Metrics Metrics { get; }
    }

    /// <summary>Connection information for those connectors that read information from
    /// external sources instead of being written to</summary>
    public interface IConnectorInformation
    {
        /// <summary>Number of additional slots currently occupied (if the connector has a
        /// fixed size storage structure)</summary>
        int OccupiedSlots { get; }

        /// <summary>Number of remaining free slots (same requirement as OccupiedSlots)</summary>
        int VacantSlots { get; }

        /// <summary>Ideal number of items to bulk consume, if a BulkConsume operation is used.</summary>
        int BulkQuantity { get; }
    }

    /// <summary>Input connectors interface (consuming information from a queue or storage system)</summary>
    public interface IInputConnector : IConnectorBase
    {
        /// <summary>
        /// The returned bool reports whether an item was produced into item.
        /// </summary>
        bool ConsumeObject(out object item);

        /// <summary>
        /// The callback receives the connector and the consumed item once one is available.
        /// </summary>
        void ConsumeObjectAsynchronously(ConnectorConsumeObjectCallback callback);
    }

    /// <summary>IInputConnectors describe the interface between a policy and its inputs</summary>
    public interface IInputConnector<T>: IInputConnector, IConnectorBase
    {
        /// <summary>Consumes a single object stored by the connector</summary>
        bool Consume(out T item);

        /// <summary>
        /// Typed counterpart of ConsumeObjectAsynchronously.
        /// </summary>
        void ConsumeAsynchronously(ConnectorConsumeCallback<T> callback);

        /// <summary>Consumes multiple objects at once</summary>
        bool BulkConsume(out T[] item);

        /// <summary>Triggered whenever an item is consumed</summary>
        event ConnectorConsumeEventHandler<T> ItemConsumed;

        /// <summary>Triggered whenever items are bulk consumed</summary>
        event ConnectorBulkConsumeEventHandler<T> ItemsConsumed;
    }

    /// <summary>Output connectors interface (producing items into a queue or storage)</summary>
    public interface IOutputConnector : IConnectorBase
    {
        /// <summary>
        /// Untyped entry point for callers without the generic type.
        /// </summary>
        bool ProduceObject(object item);

        void ProduceObjectAsynchronously(object item, ConnectorProduceObjectCallback callback);

        /// <summary>
        /// Takes a non-generic sequence, so its elements are not checked against T at compile time.
        /// </summary>
        bool BulkProduceObject(System.Collections.IEnumerable items);
    }

    /// <summary>IOutputConnectors describe the interface between a policy and its outputs</summary>
    public interface IOutputConnector<T> : IOutputConnector, IConnectorBase
    {
        /// <summary>Produces a single item into the connector</summary>
        bool Produce(T item);

        /// <summary>
        /// The callback receives the connector and the item that was produced.
        /// </summary>
        void ProduceAsynchronously(T item, ConnectorProduceCallback<T> callback);

        /// <summary>Produces multiple objects at once</summary>
        bool BulkProduce(System.Collections.Generic.IEnumerable<T> items);

        /// <summary>Triggered whenever an item is produced</summary>
        event ConnectorProduceEventHandler<T> ItemProduced;
        /// <summary>
        /// Raised for BulkProduce, carrying the whole batch.
        /// </summary>
        event ConnectorBulkProduceEventHandler<T> ItemsProduced;
    }
}
