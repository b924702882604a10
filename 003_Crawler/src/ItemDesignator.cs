/*
 * Routes items taken from the marshaller input queue to connected clients: each designated item
 * carries a client identifier, and Consume hands the item to that client's sender proxy. The
 * network communicator registers clients through AddClient, and the consumer is started only once
 * the registered count reaches the minimum, so items wait in the queue until enough clients are
 * connected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Crawler
{
    class ItemDesignator<U, V> : SimpleConsumer<V> where V : DesignatedItem<U>
    {
        int minimumClientCount = 1;
        Dictionary<Guid, ClientProxy<U>> clientDictionary = new Dictionary<Guid, ClientProxy<U>>();

        public ItemDesignator(IInputConnector<V> queue, int minimumClientCount) : base(queue)
        {
            InternalName = "Item Designator";
            this.minimumClientCount = minimumClientCount;
        }

        public int MinimumClientCount
        {
            get { return minimumClientCount; }
            set { minimumClientCount = value; }
        }

        public ClientProxy<U> this[Guid uid]
        {
            get { return clientDictionary[uid]; }
        }

        public bool TryGetClient(Guid uid, out ClientProxy<U> proxy)
        {
            return clientDictionary.TryGetValue(uid, out proxy);
        }

        /// <summary>
        /// A Guid that is already registered makes Dictionary.Add throw ArgumentException; the
        /// communicator looks it up with TryGetClient first.
        /// </summary>
        public void AddClient(Guid uid, ClientProxy<U> proxy)
        {
            lock (clientDictionary)
            {
                clientDictionary.Add(uid, proxy);
                TryStart();
            }
        }

        /// <summary>
        /// With a minimum of 3, the first two AddClient calls leave the designator idle and the
        /// third starts it; a running designator is not started again.
        /// </summary>
        public void TryStart()
        {
            // Clients joining once the designator runs do not start it again.
            if (componentThreadState != ComponentThreadState.Running && clientDictionary.Count >= minimumClientCount)
            {
                Logging.WriteStatus("Initial client number threshold reached.");
                Start();
            }
        }

        protected override void Consume(V data)
        {
            lock (clientDictionary)
            {
                // An identifier with no registered client makes the indexer throw
                // KeyNotFoundException; the lock keeps AddClient from changing the dictionary
                // during the lookup.
                clientDictionary[data.Identifier].SenderProxy.Enqueue(data.Item);
            }
        }

        protected override PropertySheet CreateProperties()
        {
            return new ItemDesignatorPropertySheet<U>();
        }

        protected override void FillProperties(PropertySheet propertySheet)
        {
            base.FillProperties(propertySheet);
            ItemDesignatorPropertySheet<U> properties = (ItemDesignatorPropertySheet<U>) propertySheet;
            properties.MinimumClientCount = minimumClientCount;
        }

        protected override void SetProperties(PropertySheet propertySheet)
        {
            ItemDesignatorPropertySheet<U> properties = (ItemDesignatorPropertySheet<U>) propertySheet;
            minimumClientCount = properties.MinimumClientCount;

            base.SetProperties(propertySheet);
        }
    }

    /// <summary>
    /// Serializable view of the designator's settings; MinimumClientCount is editable and read back
    /// by SetProperties, while ItemType is read-only.
    /// </summary>
    [Serializable]
    public class ItemDesignatorPropertySheet<U> : ComponentPropertySheet
    {
        int minimumClientCount = 1;

        [Category("Clients")]
        [Description("The minimum number of clients that should connect to this designator before it is started.")]
        public int MinimumClientCount
        {
            get { return minimumClientCount; }
            set { minimumClientCount = value; }
        }

        [Category("Items")]
        [Description("The type of items this designator assigns to clients.")]
        [ReadOnly(true)]
        public Type ItemType
        {
            get { return typeof(U); }
        }
    }
}
