using System;
using System.Net.Sockets;
using System.Threading;

namespace Crawler
{
	/// <summary>
	/// This component writes data serialized over a stream to a TCP/IP server running at the address
	/// specified in the constructor. In the event of dropped connections, it will reconnect (at the
	/// time of the next write operation) and continue its functionality. Data is lost in the meantime.
	/// Note that this component may also share a stream connnection (i.e., it does not open its own
	/// connection) and thus cannot re-open a dropped connection (if it can, the same trick will have to
	/// be played in the reader as well, or connections will be created from the next readers forever).
	/// </summary>
	public class NetworkSender : GenericComponent
	{
		/// <summary>
		/// The connection timeout in milliseconds.
		/// </summary>
		private const int sendTimeout = 5000;

		/// <summary>
		/// TCP connection with the server.
		/// </summary>
		private TcpClient client;

		/// <summary>
		/// Network stream to the server.
		/// </summary>
		private NetworkStream networkStream;

		/// <summary>
		/// Locator for the connection.
		/// </summary>
		private Uri recipientLocator;

		/// <summary>
		/// Connection identifier.
		/// </summary>
		private Guid connectionIdentifier;

		/// <summary>
		/// Locator to announce for reply connections.
		/// </summary>
		private Uri replyLocator;

		/// <summary>
		/// Timer for keeping tab of response timeout.
		/// </summary>
		private Timer senderTimer;

		/// <summary>
		/// Transmitter component.
		/// </summary>
		private NetworkTransmitter transmitter = new NetworkTransmitter();

		/// <summary>
		/// Connects the component to a remote server with the specified locator name.
		/// The component name is automatically chosen as "NetworkSender". This constructor opens
		/// its own TCP connection. Only 'tcp' scheme is supported currently.
		/// Used to model the topology, but only meaningful for deserialized objects.
		/// </summary>
		/// <param name="uri">App/net uri of the remote port.</param>
		public NetworkSender(Uri uri)
		{
			this.InternalName = "NetworkSender";
			this.recipientLocator = uri;
			// Connects at once, so a bad locator or unreachable host throws from the constructor,
			// after closing the socket it opened.
			try
			{
				Connect();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Uses a network stream (possibly shared) to push data. This constructor does not provide for reconnections.
		/// (See above.)
		/// </summary>
		/// <param name="stream">Network stream.</param>
		public NetworkSender(NetworkStream stream)
		{
			this.InternalName = "NetworkSender";
			this.networkStream = stream;
		}

		/// <summary>
		/// Default constructor. The component name is automatically chosen as "NetworkSender".
		/// </summary>
		public NetworkSender()
		{
			this.InternalName = "NetworkSender";
		}

		/// <summary>
		/// Sends a welcome message to the inverse connection terminating in this object,
		/// delivering the locator (uri) at which the server is reachable in the URL query field
		/// and the connection identifier in the URL fragment field (which must be parseable by
		/// the NetworkReceiver into a GUID).
		/// </summary>
		[OutputConnectorBindingProperty]
		public Uri RemoteConnector
		{
			set
			{
				UriBuilder builder = new UriBuilder(value);
				// Query holds the reply locator and Fragment the connection GUID, each after its
				// leading '?' or '#'; both are stripped from the recipient address.
				if (value.Query != null && value.Query.Length > 1)
				{
					replyLocator = new Uri(value.Query.Substring(1));
					builder.Query = null;
				}
				else
				{
					replyLocator = null;
				}
				if (value.Fragment != null && value.Fragment.Length > 1)
				{
					// A fragment that is not a valid GUID throws FormatException from this setter.
					connectionIdentifier = new Guid(value.Fragment.Substring(1));
					builder.Fragment = null;
				}
				else
				{
					connectionIdentifier = Guid.Empty;
				}
				// Setting this does not connect; the connection is opened on the next Send.
				recipientLocator = builder.Uri;
			}
		}

		/// <summary>
		/// Gets or sets the connection identifier.
		/// </summary>
		public Guid Identifier
		{
			get
			{
				return connectionIdentifier;
			}
			set
			{
				connectionIdentifier = value;
			}
		}

		/// <summary>
		/// Gets or sets the recipient locator.
		/// </summary>
		public Uri RecipientAddress
		{
			get
			{
				return recipientLocator;
			}
			set
			{
				recipientLocator = value;
			}
		}

		/// <summary>
		/// Gets or sets the reply locator.
		/// </summary>
		public Uri ReplyAddress
		{
			get
			{
				return replyLocator;
			}
			set
			{
				replyLocator = value;
			}
		}

		/// <summary>
		/// Connnects to a remote TCP server (the difference from the client is mainly semantical, i.e.,
		/// the behavior of the TcpListener class being a server vs. TcpClient being the client). Only
		/// TCP connections are supported by this routine.
		/// </summary>
		private void Connect()
		{
			lock (this)
			{
				// Only the tcp scheme is accepted; any other throws before a socket is created.
				if (recipientLocator.Scheme == "tcp")
				{
					client = new TcpClient();
					Logging.WriteStatus("Connecting to {0}:{1}...", recipientLocator.Host, recipientLocator.Port);
					// All addresses resolved for the host are tried by TcpClient.
					client.Connect(System.Net.Dns.GetHostAddresses(recipientLocator.Host), recipientLocator.Port);
					networkStream = client.GetStream();
				}
				else
				{
					throw new CrawlerException(string.Format("Uri scheme {0} is not supported.", recipientLocator.Scheme));
				}

				// The welcome message must be the first object on the stream so the receiver can
				// match the connection and reply address.
				WelcomeMessage message = new WelcomeMessage();
				message.ConnectionIdentifier = connectionIdentifier;
				message.ReplyAddress = replyLocator;
				transmitter.Serialize(networkStream, message);
			}
		}

		/// <summary>
		/// Initializes the network connector.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// This synchronous method writes the argument to store through the given network
		/// stream. Note that only output data (e.g., no provider exchanges) is transmitted
		/// this way.
		/// </summary>
		/// <param name="obj">Object to write.</param>
		public void Send(object obj)
		{
			lock (this)
			{
				try
				{
					// Reconnects only when this object owns the connection; a sender built on a
					// shared stream has no locator and never reconnects.
					if (client == null && recipientLocator != null)
					{
						Connect();
					}
				}
				catch (SocketException)
				{
					// On failure the client is dropped so the next Send retries the connection;
					// the exception still reaches the caller.
					if (client != null)
					{
						client.Close();
					}
					client = null;
					LogStatusMessage("Cannot connect to remote party.");
					throw;
				}

				try
				{
					transmitter.Serialize(networkStream, obj);
				}
				catch (System.IO.IOException)
				{
					if (client != null)
					{
						client.Close();
					}
					// After a write error the next Send reconnects and resends the welcome
					// message; the failed object is not resent.
					client = null;
					LogStatusMessage("Data transfer error.");
					throw;
				}
			}
		}

		/// <summary>
		/// Closes the connection if one has been opened inside the object (node).
		/// </summary>
		public override void Dispose()
		{
			lock (this)
			{
				// A stream passed in from outside is left open, since its client is null.
				if (client != null)
				{
					if (networkStream != null)
					{
						networkStream.Close();
					}
					client.Close();
				}
			}
		}
	}
}
