/*
 * Fetches one URL over a raw TCP connection with a hand-built HTTP/1.1 request. GetResponse writes
 * the request line and the headers of an HttpRequest, then reads the status line and header lines
 * into an HttpResponse. It reads the body by chunked transfer coding, by Content-Length, or until
 * the peer closes, and decodes it as UTF-8. ReadLine, ReadChunkSize and Read all take bytes from
 * the one stream, so the order of calls follows the order of the message on the wire.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Crawler
{
	/// <summary>
	/// A GET request for a URL with its request headers.
	/// </summary>
	class HttpRequest
	{
		private Uri url;
		private HttpRequestHeaders headers = new HttpRequestHeaders();

		public HttpRequest(Uri url)
		{
			this.url = url;
		}

		public Uri Url { get { return url; } }

		public HttpRequestHeaders Headers
		{
			get { return headers; }
			set { headers = value; }
		}
	}

	/// <summary>
	/// One HTTP/1.1 exchange over a TCP connection to the first address of the host that answers.
	/// The body is read by Content-Length, in chunks, or to the end of the connection.
	/// </summary>
	class HttpConnection : IDisposable
	{
		/// <summary>
		/// Milliseconds, so a send or a receive that stalls for 30 seconds fails.
		/// </summary>
		private const int timeout = 30000;
		private Uri url;
		private TcpClient client = new TcpClient();
		private Stream stream;

		public HttpConnection(Uri url, IPAddress[] addresses)
		{
			this.url = url;
			client.ReceiveTimeout = timeout;
			client.SendTimeout = timeout;
			// The addresses are tried in order until one accepts.
			client.Connect(addresses, url.Port);
			stream = client.GetStream();
		}

		public HttpResponse GetResponse(HttpRequest request)
		{
			StringBuilder message = new StringBuilder();
			message.AppendFormat("GET {0} HTTP/1.1\r\n", request.Url.PathAndQuery);
			foreach (HttpHeader header in request.Headers)
			{
				message.AppendFormat("{0}: {1}\r\n", header.Name, header.Value);
			}
			message.Append("\r\n");
			byte[] bytes = Encoding.ASCII.GetBytes(message.ToString());
			stream.Write(bytes, 0, bytes.Length);

			HttpResponse response = new HttpResponse(url);
			response.ParseResponseStatusLine(ReadLine());
			// Header lines end at the first empty line, which ReadLine returns once CR is dropped.
			for (string line = ReadLine(); line.Length > 0; line = ReadLine())
			{
				response.ParseHeaderLine(line);
			}

			MemoryStream body = new MemoryStream();
			// Chunked coding is checked before Content-Length, so a response that carries both is
			// read as chunked.
			if (IsChunked(response.Headers))
			{
				// A chunk size of 0 ends the loop; after each chunk's data, ReadLine consumes the
				// CRLF that closes it.
				for (int size = ReadChunkSize(); size > 0; size = ReadChunkSize())
				{
					Read(body, size);
					ReadLine();
				}
				// Trailer lines up to the empty line that ends the message.
				while (ReadLine().Length > 0) { }
			}
			else if (response.Headers.ContentLength != null)
			{
				Read(body, response.Headers.ContentLength.Length);
			}
			else
			{
				// With neither header the body runs until the server closes the connection.
				stream.CopyTo(body);
			}
			response.Body = Encoding.UTF8.GetString(body.ToArray());
			return response;
		}

		private static bool IsChunked(HttpResponseHeaders headers)
		{
			foreach (HttpTransferEncodingHeader header in headers.TransferEncodings)
			{
				if (header.Coding == HttpTransferCoding.Chunked)
					return true;
			}
			return false;
		}

		private int ReadChunkSize()
		{
			HttpChunkHeader chunk = new HttpChunkHeader();
			chunk.Value = ReadLine();
			return chunk.Size;
		}

		private string ReadLine()
		{
			StringBuilder line = new StringBuilder();
			// One byte becomes one char; CR is dropped wherever it appears and LF ends the line,
			// so "200 OK\r\n" gives "200 OK".
			for (int c = stream.ReadByte(); c != '\n'; c = stream.ReadByte())
			{
				if (c < 0)
					throw new IOException("The connection was closed before the end of the line.");
				if (c != '\r')
					line.Append((char)c);
			}
			return line.ToString();
		}

		private void Read(Stream target, int count)
		{
			// Each read asks for at most the bytes still owed: for count 10000 the first read asks
			// for 8192 bytes and the next for up to 1808.
			byte[] buffer = new byte[8192];
			while (count > 0)
			{
				int read = stream.Read(buffer, 0, Math.Min(count, buffer.Length));
				if (read <= 0)
					throw new IOException("The connection was closed before the end of the body.");
				target.Write(buffer, 0, read);
				count -= read;
			}
		}

		public void Dispose()
		{
			client.Close();
		}
	}
}
