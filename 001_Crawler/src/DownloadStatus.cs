using System;

namespace Crawler
{
	/// <summary>
	/// The outcome of a download: an HTTP status code, an exception that ended it, or unknown. As
	/// an int it is the status code, a negative number for an exception, or 0 when unknown.
	/// </summary>
	[Serializable]
	class DownloadStatus
	{
		public enum ExceptionType
		{
			SocketException,
			IOException,
			NameResolvingException
		}

		private int code;

		public DownloadStatus()
		{
		}

		public DownloadStatus(int httpStatusCode)
		{
			code = httpStatusCode;
		}

		public DownloadStatus(ExceptionType exception)
		{
			code = -1 - (int)exception;
		}

		public bool IsSuccessful
		{
			get { return code >= 200 && code < 300; }
		}

		/// <summary>
		/// 0 when the download ended without an HTTP status.
		/// </summary>
		public int HttpStatusCode
		{
			get { return Math.Max(code, 0); }
		}

		public static explicit operator int(DownloadStatus status)
		{
			return status.code;
		}

		public override string ToString()
		{
			return code > 0 ? code.ToString() : code < 0 ? ((ExceptionType)(-1 - code)).ToString() : "Unknown";
		}
	}

	class DownloadRequest
	{
		private Uri url;
		private Uri referer;

		/// <summary>
		/// The referer is null for a URL that no page links to, such as a seed.
		/// </summary>
		public DownloadRequest(Uri url, Uri referer)
		{
			this.url = url;
			this.referer = referer;
		}

		public Uri Url { get { return url; } }
		public Uri Referer { get { return referer; } }
	}

	class DownloadStatistics
	{
		private Uri url;
		private DownloadStatus status;
		private int length;
		private DateTime startTime;

		public DownloadStatistics(Uri url, DownloadStatus status, int length, DateTime startTime)
		{
			this.url = url;
			this.status = status;
			this.length = length;
			this.startTime = startTime;
		}

		public Uri Url { get { return url; } }
		public DownloadStatus Status { get { return status; } }
		public int Length { get { return length; } }
		public DateTime StartTime { get { return startTime; } }
	}

	/// <summary>
	/// A downloaded document: its statistics, response headers and content.
	/// </summary>
	class HttpDocument : DownloadStatistics
	{
		private HttpResponseHeaders headers;
		private string content;

		public HttpDocument(Uri url, DownloadStatus status, DateTime startTime, HttpResponseHeaders headers, string content)
			: base(url, status, content.Length, startTime)
		{
			this.headers = headers;
			this.content = content;
		}

		public HttpResponseHeaders Headers { get { return headers; } }
		public string Content { get { return content; } }
	}
}
