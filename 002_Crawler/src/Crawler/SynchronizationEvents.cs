/*
 * Holds the wait handles for a bounded buffer of a given capacity. One semaphore counts filled
 * slots and one counts free slots; there is a mutex each for producers and consumers, plus a
 * manual-reset exit event. Each wait array puts the exit event at index 0. WaitAny reports the
 * lowest signalled index, so once exit is set every such wait returns 0, and all waiting threads
 * are released together.
 */
using System.Threading;

namespace Crawler
{
	class SynchronizationEvents
	{
		private EventWaitHandle	exitEvent = new ManualResetEvent(false);
		private Semaphore		availabilityEvent;
		private Semaphore		vacancyEvent;
		private Mutex			consumerMutex = new Mutex();
		private Mutex			producerMutex = new Mutex();
		private WaitHandle[]	consumerEventArray;
		private WaitHandle[]	producerEventArray;
		private WaitHandle[]	consumerMutexArray;
		private WaitHandle[]	producerMutexArray;

		public SynchronizationEvents(int capacity)
		{
			// Filled slots start at 0 and free slots at capacity. With capacity 4 there are 0
			// filled and 4 free, and releasing either semaphore past 4 throws
			// SemaphoreFullException.
			availabilityEvent = new Semaphore(0, capacity);
			vacancyEvent = new Semaphore(capacity, capacity);
			consumerEventArray = new WaitHandle[] { exitEvent, availabilityEvent };
			producerEventArray = new WaitHandle[] { exitEvent, vacancyEvent };
			consumerMutexArray = new WaitHandle[] { exitEvent, consumerMutex };
			producerMutexArray = new WaitHandle[] { exitEvent, producerMutex };
		}

		public EventWaitHandle	ExitEvent			{ get { return exitEvent; } }
		public Semaphore		AvailabilityEvent	{ get { return availabilityEvent; } }
		public Semaphore		VacancyEvent		{ get { return vacancyEvent; } }
		public WaitHandle[]		ProducerEventArray	{ get { return producerEventArray; } }
		public WaitHandle[]		ConsumerEventArray	{ get { return consumerEventArray; } }
		public Mutex			ProducerMutex		{ get { return producerMutex; } }
		public Mutex			ConsumerMutex		{ get { return consumerMutex; } }
		public WaitHandle[]		ProducerMutexArray	{ get { return producerMutexArray; } }
		public WaitHandle[]		ConsumerMutexArray	{ get { return consumerMutexArray; } }
	}
}
