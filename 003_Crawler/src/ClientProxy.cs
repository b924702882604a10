/*
 * Holds one remote client's connection pair: an inbound connection the receiver proxy reads from
 * and an optional reply connection the sender proxy writes to, with the inbound stream used for
 * replies when no reply connection exists. The network communicator creates it on a client's first
 * welcome and swaps in new sockets through SetTcpClients when the same identifier reconnects. The
 * socket setters and close methods lock the instance so a reconnect and a close on different
 * threads do not interleave.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace Crawler
{
    class ClientProxy<T>
    {
        Guid guid;
        TcpClient client;
        TcpClient replyClient;
        NetworkStream stream;
        NetworkStream replyStream;
        SenderProxy<T> senderProxy;
        ReceiverProxy<T> receiverProxy;

        public Guid Uid
        {
            get { return guid; }
            set { guid = value; }
        }

        public TcpClient Client
        {
            get { return client; }
            // Replaces the inbound connection without closing the previous one.
            set
            {
                lock (this)
                {
                    client = value;
                    if (client != null) stream = client.GetStream();
                }
            }
        }

        public TcpClient ReplyClient
        {
            get { return replyClient; }
            set
            {
                lock (this)
                {
                    replyClient = value;
                    if (replyClient != null) replyStream = replyClient.GetStream();
                }
            }
        }

        public NetworkStream Stream
        {
            get { return stream; }
        }

        public NetworkStream ReplyStream
        {
            get { return replyStream; }
        }

        public SenderProxy<T> SenderProxy
        {
            get { return senderProxy; }
            set { senderProxy = value; }
        }

        public ReceiverProxy<T> ReceiverProxy
        {
            get { return receiverProxy; }
            set { receiverProxy = value; }
        }

        public ClientProxy(Guid guid, TcpClient client, TcpClient replyClient)
        {
            this.guid = guid;
            SetTcpClients(client, replyClient);
        }

        /// <summary>
        /// Client must not be null, since its stream is taken unconditionally; a null replyClient
        /// makes ReplyStream the same object as Stream.
        /// </summary>
        public void SetTcpClients(TcpClient client, TcpClient replyClient)
        {
            lock (this)
            {
                this.client = client;
                stream = client.GetStream();
                this.replyClient = replyClient;
                if (replyClient != null)
                {
                    replyStream = replyClient.GetStream();
                }
                else replyStream = stream;
            }
        }

        /// <summary>
        /// Sets Client to null but leaves Stream referring to the closed stream; the receiver proxy
        /// tests Client, not Stream, before reading.
        /// </summary>
        public void CloseClient()
        {
            lock (this)
            {
                if (client != null)
                {
                    stream.Close();
                    client.Close();
                    client = null;
                }
            }
        }

        public void CloseReplyClient()
        {
            lock (this)
            {
                if (replyClient != null)
                {
                    replyStream.Close();
                    replyClient.Close();
                    replyClient = null;
                }
            }
        }

        /// <summary>
        /// Throws InvalidCastException unless given a ProxyPropertySheet of the same item type; a
        /// remote endpoint on port 5000 yields an http URI with that address as host and port 5000.
        /// </summary>
        public void FillProperties(PropertySheet propertySheet)
        {
            ProxyPropertySheet<T> properties = (ProxyPropertySheet<T>) propertySheet;
            properties.ClientUid = guid;
            if (client != null)
            {
                IPEndPoint endPoint = client.Client.RemoteEndPoint as IPEndPoint;
                if (endPoint != null)
                {
                    UriBuilder builder = new UriBuilder();
                    builder.Port = endPoint.Port;
                    builder.Host = endPoint.Address.ToString();
                    properties.ClientUrl = builder.Uri;
                }
            }
        }
    }
}
