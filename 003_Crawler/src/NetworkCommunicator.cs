/*
 * Accepts client connections on a loopback TCP port and wires each identified client into the
 * marshalling pipeline. A client must open with a welcome message carrying its Guid; the
 * communicator registers that Guid with the marshall database, optionally dials back to a reply
 * address, then either builds a client proxy with sender and receiver proxies or, for a known
 * Guid, swaps in the new sockets. Received items flow out through the marshaller output connector;
 * marshaller input items pass through the embedded designator to the matching sender proxy.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

namespace Crawler
{
    /// <summary>
    /// Binds the generic communicator to URIs; the attributes declare the connectors whose binding
    /// properties below receive the port, the queues and the database.
    /// </summary>
    [InputConsumer("receiver", typeof(Uri))]
    [OutputProducer("sender", typeof(Uri))]
    [DataConsumer(typeof(MarshallDatabase))]
    [OutputProducer("marshaller", typeof(Uri))]
    [InputConsumer("marshaller", typeof(DesignatedUri))]
    class NetworkUriCommunicator : NetworkCommunicator<Uri, DesignatedUri> { }

    class NetworkCommunicator<U, V> : GenericThreadedComponent where V : DesignatedItem<U>
    {
        int minimumClientCount = 1;
        ItemDesignator<U, V> designator;
        TcpListener listener;
        int port;
        MarshallDatabase database;
        IOutputConnector<U> outputQueue;
        IInputConnector<V> inputQueue;

        [InputConnectorBindingProperty("receiver")]
        public Uri ReceiverSourceConnector
        {
            // Only the port is kept; Initialize binds the listener to it, so this must be set
            // first.
            set { port = value.Port; }
        }

        [OutputConnectorBindingProperty("marshaller")]
        public IOutputConnector<U> MarshallerSinkConnector
        {
            set { outputQueue = value; }
        }

        [InputConnectorBindingProperty("marshaller")]
        public IInputConnector<V> MarshallerSourceConnector
        {
            // Replacing the source rebuilds the designator with the current minimum client count
            // and swaps it among the embedded components; null leaves no designator.
            set
            {
                inputQueue = value;
                if (designator != null) EmbeddedComponents.Remove(designator);
                if (value != null)
                {
                    designator = new ItemDesignator<U, V>(value, minimumClientCount);
                    EmbeddedComponents.Add(designator);
                }
                else designator = null;
            }
        }

        [OutputConnectorBindingProperty("sender")]
        public Uri SenderSinkConnector
        {
            set { }
        }

        [ProviderBindingProperty]
        public MarshallDatabase Provider
        {
            set { database = value; }
        }

        public int MinimumClientCount
        {
            get { return minimumClientCount; }
            set
            {
                minimumClientCount = value;
                if (designator != null) designator.MinimumClientCount= minimumClientCount;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Bound to the loopback address, so only processes on the same machine can connect.
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public override void Start()
        {
            // The listener starts before the worker thread so Execute can accept at once.
            listener.Start();
            if (designator != null) designator.TryStart();
            base.Start();
        }

        public override void Suspend()
        {
            base.Suspend();
            if (designator != null) designator.Suspend();
            listener.Stop();
        }

        protected override void Execute()
        {
            while (componentThreadState == ComponentThreadState.Running)
            {
                TcpClient tcpClient = listener.AcceptTcpClient();
                NetworkStream stream = tcpClient.GetStream();
                NetworkTransmitter transmitter = new NetworkTransmitter();
                object message;
                // An unreadable message is refused below like any other that is no welcome.
                try { message = transmitter.Deserialize(stream); }
                catch (Exception) { message = null; }

                if (message is WelcomeMessage)
                {
                    WelcomeMessage welcomeMessage = (WelcomeMessage)message;
                    // The Guid is registered with the database on every welcome, including a known
                    // client's reconnect.
                    database.RegisterGuid(welcomeMessage.ConnectionIdentifier);

                    LogStatusMessage("Incoming connection from {0} accepted.", tcpClient.Client.RemoteEndPoint);
                    TcpClient replyClient = null;
                    // Without a reply address replyClient stays null and the proxy sends replies
                    // on the inbound stream.
                    if (welcomeMessage.ReplyAddress != null)
                    {
                        // Initializing an extra, separate stream for sending data to the client.
                        replyClient = new TcpClient();
                        try
                        {
                            replyClient.Connect(welcomeMessage.ReplyAddress.Host, welcomeMessage.ReplyAddress.Port);

                            // Sending OK signal.
                            WelcomeMessage okMessage = new WelcomeMessage();
                            // The acknowledgement is a welcome with the same Guid and no reply
                            // address, written on the new reply connection.
                            okMessage.ConnectionIdentifier = welcomeMessage.ConnectionIdentifier;
                            okMessage.ReplyAddress = null;
                            transmitter.Serialize(replyClient.GetStream(), okMessage);
                        }
                        catch (Exception)
                        {
                            // A reply address that cannot be reached closes the connection; the
                            // loop goes on accepting.
                            LogStatusMessage("Reply address {0} unreachable, connection closed.", welcomeMessage.ReplyAddress);
                            replyClient.Close();
                            stream.Close();
                            tcpClient.Close();
                            continue;
                        }
                    }

                    ClientProxy<U> proxy;
                    // A known Guid keeps its existing proxies and only gets the new sockets, so
                    // its queued items are kept across a reconnect.
                    if (!designator.TryGetClient(welcomeMessage.ConnectionIdentifier, out proxy))
                    {
                        proxy = new ClientProxy<U>(welcomeMessage.ConnectionIdentifier, tcpClient, replyClient);
                        SenderProxy<U> senderProxy = new SenderProxy<U>(proxy);
                        ReceiverProxy<U> receiverProxy = new ReceiverProxy<U>(outputQueue, proxy);
                        // The sender proxy attached itself to the client proxy in its constructor,
                        // so if AddClient starts the designator, Consume can already enqueue;
                        // items wait until the sender thread starts below.
                        designator.AddClient(welcomeMessage.ConnectionIdentifier, proxy);

                        // Each proxy becomes an embedded component of the communicator and is
                        // initialized before it is started.
                        EmbeddedComponents.Add(senderProxy);
                        EmbeddedComponents.Add(receiverProxy);
                        senderProxy.Initialize();
                        receiverProxy.Initialize();
                        senderProxy.Start();
                        receiverProxy.Start();
                    }
                    else
                    {
                        proxy.SetTcpClients(tcpClient, replyClient);
                    }
                }
                else
                {
                    // The refused socket is closed and the loop returns to accepting.
                    LogStatusMessage("Incoming connection from {0} refused, inadequate identification.", tcpClient.Client.RemoteEndPoint);
                    stream.Close();
                    tcpClient.Close();
                }
            }
        }
    }
}
