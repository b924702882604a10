/*
 * Reads objects sent by one client and produces them one at a time to the output connector. Arrays
 * are flattened into a local queue that is drained before the stream is read again;
 * TransmissionMessage objects and unrecognized types are dropped. A read error closes the client
 * connection, after which the proxy polls every 10 seconds until a reconnect supplies new sockets.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Crawler
{
    class ReceiverProxy<T> : SimpleProducer<T>
    {
        ClientProxy<T> proxy;
        NetworkTransmitter transmitter;
        Queue<T> receiverQueue;

        public ReceiverProxy(IOutputConnector<T> connector, ClientProxy<T> clientProxy) : base(connector)
        {
            transmitter = new NetworkTransmitter();
            receiverQueue = new Queue<T>();
            proxy = clientProxy;
            // Only one receiver may be attached to a client proxy; a second throws
            // CrawlerException until Dispose detaches the first.
            if (proxy.ReceiverProxy != null)
                throw new CrawlerException(String.Format("A {0} is already registered with this {1}.",
                    typeof(ReceiverProxy<>), typeof(ClientProxy<>)));
            proxy.ReceiverProxy = this;
            InternalName = "Receiver Proxy";
        }

        /// <summary>
        /// Receives arrays of the specified type and flattens them into an item stream.
        /// </summary>
        protected override T Produce()
        {
            if (receiverQueue.Count > 0) return receiverQueue.Dequeue();
            // Keeps reading the stream until at least one item is queued or the component stops
            // running.
            while ((receiverQueue.Count == 0) && (componentThreadState == ComponentThreadState.Running))
            {
                if (proxy.Client != null)
                {
                    try
                    {
                        object obj = transmitter.Deserialize(proxy.Stream);
                        if (obj is TransmissionMessage)
                        {
                        }
                        else if (obj is T[])
                        {
                            T[] items = (T[])obj;
                            LogStatusMessage("{0} {1}(s) have been received from {2}.",
                                items.Length, typeof(T), proxy.Client.Client.RemoteEndPoint);
                            foreach (T item in items) receiverQueue.Enqueue(item);
                        }
                        else if (obj is T)
                        {
                            receiverQueue.Enqueue((T)obj);
                        }
                    }
                    catch (Exception error)
                    {
                        LogStatusMessage("Connection closed: {0}", error.Message);
                        proxy.CloseClient();
                    }
                }
                else Thread.Sleep(10000);
            }
            // When stopped with nothing queued, default(T) is returned, null for reference types
            // such as Uri.
            if (receiverQueue.Count > 0) return receiverQueue.Dequeue();
            return default(T);
        }

        /// <summary>
        /// Detaches from the client proxy so a new receiver can attach, then closes the inbound
        /// connection.
        /// </summary>
        public override void Dispose()
        {
            proxy.ReceiverProxy = null;
            proxy.CloseClient();
            base.Dispose();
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
