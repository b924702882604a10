/*
 * Checks the HTTP download path end to end against a loopback socket. A one-shot server thread
 * captures the raw request and answers with a scripted response, while HttpConnection sends a
 * request built from SimpleHttpHeaderProvider headers and parses the reply into an HttpResponse.
 * The tests then assert on both sides of the exchange: the request line and headers sent, and the
 * status, headers and body received, including chunked, length-limited and read-to-close bodies.
 * DownloadStatus is checked on its own for how it folds HTTP codes and failure kinds into one
 * integer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Crawler.Tests
{
	public class DownloadTests
	{
		/// <summary>
		/// Answers one request on a loopback listener with the given bytes, then closes, and
		/// returns what the client sent.
		/// </summary>
		private static HttpResponse Exchange(string response, Uri referer, out string request)
		{
			// Port 0 lets the system pick a free port, which is read back and put into the URL.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			string received = null;
			Thread server = new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					StringBuilder text = new StringBuilder();
					// Reads one byte at a time up to the blank line that ends the request headers;
					// nothing after it is waited for.
					while (!text.ToString().EndsWith("\r\n\r\n"))
						text.Append((char)stream.ReadByte());
					received = text.ToString();
					byte[] bytes = Encoding.ASCII.GetBytes(response);
					stream.Write(bytes, 0, bytes.Length);
				}
				// Disposing the client closes the socket before the listener stops; that close is
				// what ends a body that has neither length nor chunking.
				listener.Stop();
			});
			server.Start();
			Uri url = new Uri("http://localhost:" + port + "/page?x=1");
			HttpResponse result;
			using (HttpConnection connection = new HttpConnection(url, new[] { IPAddress.Loopback }))
			{
				HttpRequest httpRequest = new HttpRequest(url);
				httpRequest.Headers = new SimpleHttpHeaderProvider().GetRequestHeaders(url, referer);
				result = connection.GetResponse(httpRequest);
			}
			// Joining after the response is parsed guarantees received has been written before it
			// is handed out; a server stuck for five seconds fails the test.
			Assert.True(server.Join(5000));
			request = received;
			return result;
		}

		[Fact]
		public void ChunkedResponseIsJoinedAndHeadersAreParsed()
		{
			string request;
			// The reply exercises a chunk extension, a trailer after the zero chunk, a Date in
			// mixed casing and an unrecognised header.
			HttpResponse response = Exchange("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nTransfer-Encoding: chunked\r\n" +
				"Date: sun, 06 NOV 1994 08:49:37 GMT\r\n" +
				"Unknown-Header: ignored\r\n\r\n5; name=value\r\nHello\r\n7\r\n, world\r\n0\r\nTrailer: x\r\n\r\n", new Uri("http://referer.example/"), out request);

			Assert.StartsWith("GET /page?x=1 HTTP/1.1\r\n", request);
			Assert.Contains("User-Agent: Crawler.NET/", request);
			Assert.Contains("Connection: close", request, StringComparison.OrdinalIgnoreCase);
			Assert.Equal(200, response.StatusCode);
			Assert.Equal("OK", response.ResponsePhrase);
			// The charset parameter is split off the media type into Encoding.
			Assert.Equal("text/html", response.Headers.ContentType.FullMediaType);
			Assert.Equal("utf-8", response.Headers.ContentType.Encoding);
			Assert.Equal("Hello, world", response.Body);
			// Date is expected back with normalised casing, Sun and Nov.
			Assert.Equal("Sun, 06 Nov 1994 08:49:37 GMT", response.Headers.Date.Value);
		}

		[Fact]
		public void BodyIsReadByContentLengthOrToTheEnd()
		{
			string request;
			// Content-Length 4 must cut the body at nope and leave EXTRA unread; a null referer
			// must add no Referer header.
			HttpResponse missing = Exchange("HTTP/1.0 404 Not Found\r\nContent-Length: 4\r\n\r\nnopeEXTRA", null, out request);
			Assert.Equal(404, missing.StatusCode);
			Assert.Equal("nope", missing.Body);
			Assert.Equal("Content-Length: 4", missing.Headers.ContentLength.ToString());
			Assert.DoesNotContain("Referer", request);

			// Without length or chunking, the body runs until the server closes the socket.
			HttpResponse closed = Exchange("HTTP/1.0 200 OK\r\n\r\nuntil the end", null, out request);
			Assert.Equal("until the end", closed.Body);
			// No Content-Type: the type predicted from the URL stands.
			Assert.Equal("text/html", closed.Headers.ContentType.FullMediaType);
		}

		[Fact]
		public void DownloadStatusTellsHttpCodesFromExceptions()
		{
			Assert.True(new DownloadStatus(200).IsSuccessful);
			Assert.False(new DownloadStatus(404).IsSuccessful);
			Assert.Equal(404, (int)new DownloadStatus(404));
			DownloadStatus failure = new DownloadStatus(DownloadStatus.ExceptionType.NameResolvingException);
			Assert.False(failure.IsSuccessful);
			Assert.Equal(0, failure.HttpStatusCode);
			// A failure kind casts to a negative integer that differs per kind, with
			// HttpStatusCode 0; a default status casts to 0.
			Assert.True((int)failure < 0);
			Assert.NotEqual((int)failure, (int)new DownloadStatus(DownloadStatus.ExceptionType.SocketException));
			Assert.Equal(0, (int)new DownloadStatus());
		}
	}
}
