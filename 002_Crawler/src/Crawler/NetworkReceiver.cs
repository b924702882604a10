/*
 * A threaded producer that reads serialized objects from a TCP stream and feeds them to its output
 * connector. The Receive thread uses a connection made to a URI or a given stream. When a port is
 * set, it instead listens for one client and listens again after each read failure. Received T
 * items, and the elements of T arrays, go into a locked queue. An auto-reset event wakes Produce,
 * which SimpleProducer.Execute calls to take one item at a time. NetworkUriReceiver fixes T to
 * Uri.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Crawler
{
	public class NetworkReceiver<T>: SimpleProducer<T>
	{
		/// <summary>
		/// A nonzero port selects listening mode; zero means the stream set by a constructor is
		/// read.
		/// </summary>
		int port;
		
		TcpClient				client;
		Queue<T>				receiverQueue		= new Queue<T>();
		EventWaitHandle			itemsAvailableEvent	= new AutoResetEvent(false);
		NetworkStream			stream;
		NetworkTransmitter		transmitter			= new NetworkTransmitter();

		public NetworkReceiver(IOutputConnector<T> connector, Uri uri): base(connector)
		{
			client = new TcpClient();
			client.Connect(Dns.GetHostAddresses(uri.Host), uri.Port);
			stream = client.GetStream();
		}

		public NetworkReceiver(IOutputConnector<T> connector, int port): base(connector)
		{
			this.port = port;
		}

		public NetworkReceiver(IOutputConnector<T> connector, NetworkStream stream): base(connector)
		{
			this.stream = stream;
		}

		public NetworkReceiver(IOutputConnector<T> connector): base(connector) { }
		public NetworkReceiver() { }

		[InputConnectorBindingProperty]
		public Uri RemoteConnector
		{
			set { BindingAddress = value; }
		}

		public Uri BindingAddress
		{
			set
			{
				if (value.Scheme != "tcp")
					throw new CrawlerException(String.Format("Uri scheme {0} is not supported.", value.Scheme));
				else if (value.Host != "localhost")
					throw new CrawlerException(String.Format("{0} components must be connected to a remote connector source of the format scheme://localhost:port'", GetType()));
				else
					port = value.Port;
			}
		}

		private void Listen()
		{
			TcpListener listener = new TcpListener(IPAddress.Any, port);
			listener.Start();
			// Exactly one client is accepted and the listener is stopped, so no other connection
			// is taken until the next Listen.
			client = listener.AcceptTcpClient();
			listener.Stop();
			stream = client.GetStream();
		}

		private void CloseConnection()
		{
			if (client != null)
				client.Close();

			if (stream != null)
				stream.Close();
		}


		#region Thread body
		public override void Start()
		{
			StartThread(new ThreadStart(Receive), "Receive");
			base.Start();
		}


		private void ProcessMessage(TransmissionMessage message)
		{
		}

		private void Receive()
		{
			try
			{
				// In listening mode the first client is awaited before any reading starts.
				if (port != 0)
					Listen();

				while (componentThreadState == ComponentThreadState.Running)
				{
					object transmittedObject;
			
					try
					{
						transmittedObject = transmitter.Deserialize(stream);
					}
					catch (IOException e)
					{
						// A listener drops the broken connection and waits for a new client. A
						// receiver given a URI or stream cannot reconnect, so the thread ends with
						// an exception.
						if (port != 0)
						{
							CloseConnection();
							Listen();
							continue;
						}

						throw new CrawlerException("The connection opened by the instantiator of this component has been unexpectedly closed.", e);
					}

					if (transmittedObject is TransmissionMessage)
						ProcessMessage((TransmissionMessage) transmittedObject);
					else if (transmittedObject is T)
					{
						lock (receiverQueue)
							receiverQueue.Enqueue((T) transmittedObject);
					}
					else if (transmittedObject.GetType().IsArray && transmittedObject.GetType().GetElementType().Equals(typeof (T)))
					{
						T[] items = (T[]) transmittedObject;

						lock (receiverQueue)
						{
							foreach (T item in items)
								receiverQueue.Enqueue(item);
						}
					}
					else
						throw new CrawlerException(String.Format("{0}, {1} or {1}[] expected, {2} received.", typeof (TransmissionMessage).ToString(), typeof (T).ToString(), transmittedObject.GetType().ToString()));

					// Tested and signalled under the lock, so a signal always stands for a queued item.
					lock (receiverQueue)
						if (receiverQueue.Count > 0)
							itemsAvailableEvent.Set();
				}
			}
			finally
			{
				// Runs whether the loop ends by a state change or by an exception.
				Dispose();
			}
		}
		#endregion


		protected override T Produce()
		{
			// Each Set wakes only one wait, so after dequeuing, the event is set again while items
			// remain. For example, with three items queued and one signal, the first call leaves
			// two and signals again.
			itemsAvailableEvent.WaitOne();
			T nextItem;
			
			lock (receiverQueue)
			{
				nextItem = receiverQueue.Dequeue();

				if (receiverQueue.Count > 0)
					itemsAvailableEvent.Set();
			}

			return nextItem;
		}

		public override void Dispose()
		{
			if (client != null)
			{
				stream.Close();
				client.Close();
			}
			base.Dispose();
		}
	}


	[InputConsumer(typeof (Uri))]
	[OutputProducer(typeof (Uri))]
	public class NetworkUriReceiver: NetworkReceiver<Uri>
	{
		/// <summary>
		/// Parameterless constructor for creation by the topology, with the connector and address
		/// bound afterwards through the binding properties.
		/// </summary>
		public NetworkUriReceiver() { }
		public NetworkUriReceiver(IOutputConnector<Uri> connector): base(connector) { }
	}
}
