/*
 * A consumer that sends each item it takes from its input connector through an embedded
 * NetworkSender, also registered in EmbeddedComponents. The identifier and address properties pass
 * straight through to that sender. A failed send is logged, waited out for ten seconds and retried
 * while the component is running. NetworkUriSender fixes T to Uri.
 */
using System;
using System.Net.Sockets;

namespace Crawler
{
	public class SimpleNetworkSender<T>: SimpleConsumer<T>
	{
		[EmbeddedComponent]
		public NetworkSender sender = null;

		const int reconnectDelay = 10000;
	
		public SimpleNetworkSender(IInputConnector<T> connector, NetworkStream stream): base(connector)
		{
			sender = new NetworkSender(stream);
			EmbeddedComponents.Add(sender);
		}

		public SimpleNetworkSender(IInputConnector<T> connector, Uri uri): base(connector)
		{
			sender = new NetworkSender(uri);
			EmbeddedComponents.Add(sender);
		}

		public SimpleNetworkSender(IInputConnector<T> connector): base(connector) { }
		
		public SimpleNetworkSender(Uri uri)
		{
			sender = new NetworkSender(uri);
			EmbeddedComponents.Add(sender);
		}

		public SimpleNetworkSender() { }

		[OutputConnectorBindingProperty]
		public Uri RemoteConnector
		{
			set { sender.RemoteConnector = value; }
		}

		public Guid Identifier
		{
			get { return sender.Identifier; }
			set { sender.Identifier = value; }
		}

		public Uri RecipientAddress
		{
			get { return sender.RecipientAddress; }
			set { sender.RecipientAddress = value; }
		}

		public Uri ReplyAddress
		{
			get { return sender.ReplyAddress; }
			set { sender.ReplyAddress = value; }
		}

		public override void Initialize()
		{
			// The base component is initialized before the embedded sender.
			base.Initialize();
			sender.Initialize();
		}

		protected override void Consume(T items)
		{
			bool sent = false;

			// Any exception counts as a transmission failure. If the component leaves the Running
			// state before a send succeeds, the item is given up.
			while (componentThreadState == ComponentThreadState.Running && !sent)
			{
				try
				{
					sender.Send(items);
					sent = true;
				}
				catch (Exception)
				{
					// The logged value is reconnectDelay in seconds: 10000 / 1000 gives 10.
					LogStatusMessage("Transmission failure, reconnecting in {0} seconds", reconnectDelay / 1000);
					System.Threading.Thread.Sleep(reconnectDelay);
					sent = false;
				}
			}
		}

		public override void Dispose()
		{
			// Constructors without a URI or stream leave sender null.
			if (sender != null)
				sender.Dispose();

			base.Dispose();
		}
	}


	[InputConsumer(typeof (Uri))]
	[OutputProducer(typeof (Uri))]
	public class NetworkUriSender: SimpleNetworkSender<Uri>
	{
		public NetworkUriSender() { }
		public NetworkUriSender(IInputConnector<Uri> connector): base(connector) { }
	}
}
