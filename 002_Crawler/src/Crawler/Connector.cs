/*
 * Passes items between components through a bounded queue guarded by wait handles and mutexes from
 * SynchronizationEvents. Producers hold the producer mutex while Put waits for a vacancy and
 * enqueues, and consumers hold the consumer mutex while Take waits for an item and dequeues. Each
 * dequeue gives a vacancy back and each enqueue signals availability. The item events fire after
 * the mutex is released, and only when the operation succeeded. The untyped and asynchronous
 * members cast or wrap calls to the typed ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Crawler
{
	/// <summary>
	/// Bounded queue between components: producers wait for a vacant slot and consumers for an
	/// occupied one. Shutdown releases every waiter; the waiting and later operations then return
	/// false.
	/// </summary>
	public class Connector<T> : IInputConnector<T>, IOutputConnector<T>, IConnectorInformation
	{
		private string name;
		private int capacity;
		private int bulkQuantity;
		private bool shuttingDown;
		private Queue<T> queue = new Queue<T>();
		private SynchronizationEvents events;

		public Connector(string name, int capacity)
		{
			this.name = name;
			this.capacity = capacity;
			// Bulk consumption starts at the full capacity.
			this.bulkQuantity = capacity;
			events = new SynchronizationEvents(capacity);
		}

		public string Name { get { return name; } }

		public bool ShuttingDown { get { return shuttingDown; } }

		/// <summary>
		/// True only once Shutdown has been called and the queue has drained.
		/// </summary>
		public bool Exiting { get { return shuttingDown && OccupiedSlots == 0; } }

		public int OccupiedSlots { get { lock (queue) return queue.Count; } }

		public int VacantSlots { get { return capacity - OccupiedSlots; } }

		public int BulkQuantity
		{
			get { return bulkQuantity; }
			// Clamped to 1..capacity: with capacity 10, setting 0 gives 1 and setting 50 gives 10.
			set { bulkQuantity = Math.Max(1, Math.Min(value, capacity)); }
		}

		public PropertySheet Properties
		{
			get
			{
				ConnectorPropertySheet properties = new ConnectorPropertySheet();
				properties.Name = name;
				properties.BulkQuantity = bulkQuantity;
				return properties;
			}
			set
			{
				// A sheet of another type is ignored, and only BulkQuantity is applied; Name stays
				// as given to the constructor.
				ConnectorPropertySheet properties = value as ConnectorPropertySheet;
				if (properties != null)
					BulkQuantity = properties.BulkQuantity;
			}
		}

		public Metrics Metrics
		{
			get
			{
				ConnectorMetrics metrics = new ConnectorMetrics();
				metrics.OccupiedSlots = OccupiedSlots;
				metrics.VacantSlots = VacantSlots;
				return metrics;
			}
		}

		public void Shutdown()
		{
			shuttingDown = true;
			events.ExitEvent.Set();
		}

		public event ConnectorConsumeEventHandler<T> ItemConsumed;
		public event ConnectorBulkConsumeEventHandler<T> ItemsConsumed;
		public event ConnectorProduceEventHandler<T> ItemProduced;
		public event ConnectorBulkProduceEventHandler<T> ItemsProduced;

		#region Consuming

		/// <summary>
		/// Takes one item once a slot is occupied; false (and default item) after Shutdown.
		/// </summary>
		private bool Take(out T item)
		{
			item = default(T);
			// A wait that ends on the first handle of the array counts as shutdown and takes
			// nothing.
			if (WaitHandle.WaitAny(events.ConsumerEventArray) == 0)
				return false;
			lock (queue)
				item = queue.Dequeue();
			// Gives one slot back so a producer waiting in Put can continue.
			events.VacancyEvent.Release();
			return true;
		}

		public bool Consume(out T item)
		{
			// The consumer mutex lets only one consumer at a time wait inside Take, so items leave
			// in queue order.
			if (WaitHandle.WaitAny(events.ConsumerMutexArray) == 0)
			{
				item = default(T);
				return false;
			}
			bool result;
			try
			{
				result = Take(out item);
			}
			finally
			{
				events.ConsumerMutex.ReleaseMutex();
			}
			// The event is raised outside the mutex, so a slow handler doesn't hold up other
			// consumers.
			if (result && ItemConsumed != null)
				ItemConsumed(this, item);
			return result;
		}

		public bool ConsumeObject(out object item)
		{
			T typedItem;
			bool result = Consume(out typedItem);
			item = typedItem;
			return result;
		}

		/// <summary>
		/// Waits for at least one item, then takes the others that are there, up to BulkQuantity.
		/// </summary>
		public bool BulkConsume(out T[] items)
		{
			List<T> taken = new List<T>();
			// Set first so that a false return leaves items as an empty array rather than null.
			items = taken.ToArray();
			if (WaitHandle.WaitAny(events.ConsumerMutexArray) == 0)
				return false;
			try
			{
				T item;
				if (!Take(out item))
					return false;
				taken.Add(item);
				// Only the first item is waited for; the others are taken while AvailabilityEvent
				// can be acquired at once. With BulkQuantity 5 and 3 queued, 3 come back.
				while (taken.Count < bulkQuantity && !shuttingDown && events.AvailabilityEvent.WaitOne(0))
				{
					lock (queue)
						taken.Add(queue.Dequeue());
					events.VacancyEvent.Release();
				}
			}
			finally
			{
				events.ConsumerMutex.ReleaseMutex();
			}
			items = taken.ToArray();
			if (ItemsConsumed != null)
				ItemsConsumed(this, items);
			return true;
		}

		public void ConsumeAsynchronously(ConnectorConsumeCallback<T> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				T item;
				// After Shutdown, Consume returns false and the callback never runs.
				if (Consume(out item))
					callback(this, item);
			});
		}

		public void ConsumeObjectAsynchronously(ConnectorConsumeObjectCallback callback)
		{
			ConsumeAsynchronously(delegate(IInputConnector<T> connector, T item) { callback(connector, item); });
		}

		#endregion

		#region Producing

		private bool Put(T item)
		{
			if (WaitHandle.WaitAny(events.ProducerEventArray) == 0)
				return false;
			lock (queue)
				queue.Enqueue(item);
			events.AvailabilityEvent.Release();
			return true;
		}

		public bool Produce(T item)
		{
			// Producers hold this mutex across Put, so items from one Produce or BulkProduce go in
			// without items from another producer between them.
			if (WaitHandle.WaitAny(events.ProducerMutexArray) == 0)
				return false;
			bool result;
			try
			{
				result = Put(item);
			}
			finally
			{
				events.ProducerMutex.ReleaseMutex();
			}
			if (result && ItemProduced != null)
				ItemProduced(this, item);
			return result;
		}

		public bool ProduceObject(object item)
		{
			// An item of the wrong type throws InvalidCastException before any waiting.
			return Produce((T) item);
		}

		/// <summary>
		/// Produces the items one after another, with no other producer in between.
		/// </summary>
		public bool BulkProduce(IEnumerable<T> items)
		{
			if (WaitHandle.WaitAny(events.ProducerMutexArray) == 0)
				return false;
			List<T> produced = new List<T>();
			try
			{
				foreach (T item in items)
				{
					// If shutdown ends a wait partway, the items already put stay queued, false is
					// returned and ItemsProduced is not raised.
					if (!Put(item))
						return false;
					produced.Add(item);
				}
			}
			finally
			{
				events.ProducerMutex.ReleaseMutex();
			}
			if (ItemsProduced != null)
				ItemsProduced(this, produced);
			return true;
		}

		public bool BulkProduceObject(IEnumerable items)
		{
			// All items are cast before any is queued, so one bad item throws and nothing is
			// produced.
			List<T> typedItems = new List<T>();
			foreach (object item in items)
				typedItems.Add((T) item);
			return BulkProduce(typedItems);
		}

		public void ProduceAsynchronously(T item, ConnectorProduceCallback<T> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				if (Produce(item))
					callback(this, item);
			});
		}

		public void ProduceObjectAsynchronously(object item, ConnectorProduceObjectCallback callback)
		{
			ProduceAsynchronously((T) item, delegate(IOutputConnector<T> connector, T produced) { callback(connector, produced); });
		}

		#endregion
	}
}
