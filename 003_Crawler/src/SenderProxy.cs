/*
 * Batches items for one client and writes them to its reply stream as arrays. Enqueue adds items
 * and signals the worker thread, which sends once 20 or more are waiting; a one-shot timer,
 * rearmed after each send, flushes smaller remainders 5 seconds later. Initialize must run before
 * Start and Suspend, since both use the timer it creates.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Crawler
{
    class SenderProxy<T> : GenericThreadedComponent
    {
        const int batchSize = 20;
        /// <summary>
        /// Items enqueued while 1000 are already waiting are dropped without notice.
        /// </summary>
        const int capacity = 1000;
        const int senderTimeout = 5000;

        ClientProxy<T> proxy;
        Timer senderTimer;
        NetworkTransmitter transmitter = new NetworkTransmitter();
        Queue<T> senderQueue = new Queue<T>();
        EventWaitHandle itemsAvailableEvent = new AutoResetEvent(false);

        public SenderProxy(ClientProxy<T> clientProxy)
        {
            proxy = clientProxy;
            if (proxy.SenderProxy != null)
                throw new CrawlerException(String.Format("A {0} is already registered with this {1}.",
                    typeof(SenderProxy<>), typeof(ClientProxy<>)));
            proxy.SenderProxy = this;
            InternalName = "Sender Proxy";
        }

        public override void Initialize()
        {
            base.Initialize();
            senderTimer = new Timer(SendOnTimeout);
        }

        public override void Start()
        {
            base.Start();
            senderTimer.Change(senderTimeout, Timeout.Infinite);
        }

        public override void Suspend()
        {
            senderTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // Wakes the worker so it returns from WaitOne and finds the component no longer
            // running.
            itemsAvailableEvent.Set();
            base.Suspend();
        }

        public override void Dispose()
        {
            senderTimer.Dispose();
            proxy.SenderProxy = null;
            proxy.CloseReplyClient();
            base.Dispose();
        }

        private void Send()
        {
            // The worker thread and the timer both send; one batch at a time goes on the stream.
            lock (transmitter)
            {
                // Nothing is sent while ReplyClient is null, whether it was closed or never set;
                // the items stay queued.
                if (proxy.ReplyClient != null)
                {
                    try
                    {
                        LogStatusMessage("Sending {0} {1}(s) to {2}...",
                            senderQueue.Count, typeof(T), proxy.ReplyClient.Client.RemoteEndPoint);
                        transmitter.Serialize(proxy.ReplyStream, PrepareArrayToSend());
                        // Each successful send pushes the timer flush back by a full 5 seconds.
                        senderTimer.Change(senderTimeout, Timeout.Infinite);
                    }
                    catch (Exception)
                    {
                        proxy.CloseReplyClient();
                    }
                }
            }
        }

        protected override void Execute()
        {
            while (componentThreadState == ComponentThreadState.Running)
            {
                // The event is auto-reset, so several Enqueue calls before the wait count as one
                // wake-up; with 25 items waiting, all 25 go out in one batch.
                itemsAvailableEvent.WaitOne();
                if (senderQueue.Count >= batchSize)
                {
                    Send();
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (senderQueue)
            {
                if (senderQueue.Count < capacity) senderQueue.Enqueue(item);
            }
            itemsAvailableEvent.Set();
        }

        public void SendOnTimeout(Object unused)
        {
            // Disarmed first so the callback cannot fire again while a slow send is running.
            senderTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (senderQueue.Count > 0) Send();
            senderTimer.Change(senderTimeout, Timeout.Infinite);
        }

        /// <summary>
        /// Takes everything queued under the queue lock, emptying it; items enqueued afterwards go
        /// into the next batch.
        /// </summary>
        public T[] PrepareArrayToSend()
        {
            lock (senderQueue)
            {
                T[] array = new T[senderQueue.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = senderQueue.Dequeue();
                }
                return array;
            }
        }

        protected override PropertySheet CreateProperties()
        {
            return new ProxyPropertySheet<T>();
        }

        protected override void FillProperties(PropertySheet propertySheet)
        {
            base.FillProperties(propertySheet);
            proxy.FillProperties(propertySheet);
        }
    }
}
