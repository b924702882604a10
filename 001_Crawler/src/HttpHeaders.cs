/*
 * Maps HTTP header names to typed header classes and stores the parsed headers of one message.
 * HttpHeaderManager builds a table from lowercase name to type by calling each listed class's
 * static GetName through reflection, and CreateByName turns a name from the wire into an empty
 * header object. The HttpHeaders constructor reflects over a subclass's private list fields and
 * keys each one by its element type's GetName, so AddByName can route a parsed header to the right
 * list. Typed properties on the request and response subclasses read the last header in a list and
 * replace the whole list on set. Each header class converts between its Value string and typed
 * fields.
 */
namespace Crawler
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;

	static class HttpHeaderManager
	{
		/// <summary>
		/// Lowercase header name to header class; filled only by the static constructor and
		/// read-only afterwards.
		/// </summary>
		private static Dictionary<string, Type> headerMappings;

		static HttpHeaderManager()
		{
			// Setting up the dictionary per loading the type.
			// Manually.
			headerMappings = new Dictionary<string, Type>();
			// Every type listed must declare a public static GetName and a public parameterless
			// constructor; a missing GetName or two types with the same lowercase name make the
			// type initializer throw.
			Type[] headers = new Type[]
			{
				typeof(HttpConnectionHeader),
				typeof(HttpContentLengthHeader),
				typeof(HttpContentTypeHeader),
				typeof(HttpDateHeader),
				typeof(HttpHostHeader),
				typeof(HttpLocationHeader),
				typeof(HttpReferrerHeader),
				typeof(HttpServerHeader),
				typeof(HttpTransferEncodingHeader),
				typeof(HttpUserAgentHeader)
			};

			foreach (Type header in headers)
			{
				// Keys are lowercased here and lookups are lowercased in CreateByName, so
				// "content-length" and "Content-Length" find the same type.
				headerMappings.Add(((string)header.GetMethod("GetName").Invoke(null, null)).ToLowerInvariant(), header);
			}
		}

		/// <summary>
		/// Returns a fresh header with default values for a known name, or null for an unknown one,
		/// so the caller fills it through Value.
		/// </summary>
		public static HttpHeader CreateByName(string name)
		{
			Type type;
			if (headerMappings.TryGetValue(name.ToLowerInvariant(), out type))
			{
				return (HttpHeader)Activator.CreateInstance(type);
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Lets code holding only an HttpHeader add to a list of a specific header type; the cast
	/// throws InvalidCastException if the header is of a different class than T.
	/// </summary>
	class HttpHeaderLinkedList<T> : LinkedList<T>, IHttpHeaderLinkedList where T : HttpHeader
	{
		public void AutocastAddLast(HttpHeader header)
		{
			AddLast((T)header);
		}
	}

	[Serializable]
	abstract class HttpHeaders : IEnumerable<HttpHeader>
	{
		/// <summary>
		/// Lowercase header name to the subclass's own list object, so headers added through
		/// AddByName show up through the typed properties and the enumerator.
		/// </summary>
		private Dictionary<string, IHttpHeaderLinkedList> members = new Dictionary<string, IHttpHeaderLinkedList>();

		/// <summary>
		/// Works because C# runs the subclass's field initializers before this base constructor, so
		/// every list field already holds a list here.
		/// </summary>
		public HttpHeaders()
		{
			// Initializing and building up the dictionary.
			// Get the declared fields, iterate through them, convert the type to HttpHeader.
			foreach (FieldInfo info in GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				string key = ((string)info.FieldType.GetGenericArguments()[0].GetMethod("GetName").Invoke(null, null)).ToLowerInvariant();
				IHttpHeaderLinkedList value = (IHttpHeaderLinkedList)(info.GetValue(this));

				members.Add(key, value);
			}
		}

		/// <summary>
		/// Names with no matching field are silently dropped. A repeated header name appends to its
		/// list, keeping arrival order.
		/// </summary>
		public void AddByName(string name, HttpHeader header)
		{
			IHttpHeaderLinkedList list;

			if (members.TryGetValue(name.ToLowerInvariant(), out list))
			{
				list.AutocastAddLast(header);
			}
		}

		/// <summary>
		/// With several headers of one name the latest one wins; an empty list gives null.
		/// </summary>
		public T Get<T>(HttpHeaderLinkedList<T> list) where T : HttpHeader
		{
			if (list.Last != null)
			{
				return list.Last.Value;
			}
			else
			{
				return default(T);
			}
		}

		/// <summary>
		/// Drops every earlier occurrence, leaving the list with exactly one element.
		/// </summary>
		public void Set<T>(HttpHeaderLinkedList<T> list, T value) where T : HttpHeader
		{
			list.Clear();
			list.AddLast(value);
		}

		/// <summary>
		/// Non-generic form that IEnumerable requires; it walks the fields the same way as the
		/// generic enumerator below.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			// FieldInfo iterator
			foreach (FieldInfo fieldInfo in GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				// HttpHeader iterator
				foreach (HttpHeader header in (IEnumerable)(fieldInfo.GetValue(this)))
				{
					yield return header;
				}
			}
		}

		/// <summary>
		/// Yields every stored header, list field by list field, looking the fields up again by
		/// reflection on each enumeration.
		/// </summary>
		public IEnumerator<HttpHeader> GetEnumerator()
		{
			// FieldInfo iterator
			foreach (FieldInfo fieldInfo in GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
			{
				// HttpHeader iterator
				foreach (HttpHeader header in (IEnumerable)(fieldInfo.GetValue(this)))
				{
					yield return header;
				}
			}
		}
	}

	/// <summary>
	/// The private fields decide which header names a request accepts; AddByName ignores any other
	/// name.
	/// </summary>
	[Serializable]
	class HttpRequestHeaders : HttpHeaders
	{
		/// <summary>
		/// Adding a private field of any other type here would break the reflection in the base
		/// constructor.
		/// </summary>
		private HttpHeaderLinkedList<HttpConnectionHeader> connection = new HttpHeaderLinkedList<HttpConnectionHeader>();
		private HttpHeaderLinkedList<HttpContentLengthHeader> contentLength = new HttpHeaderLinkedList<HttpContentLengthHeader>();
		private HttpHeaderLinkedList<HttpDateHeader> date = new HttpHeaderLinkedList<HttpDateHeader>();
		private HttpHeaderLinkedList<HttpHostHeader> host = new HttpHeaderLinkedList<HttpHostHeader>();
		private HttpHeaderLinkedList<HttpReferrerHeader> referrer = new HttpHeaderLinkedList<HttpReferrerHeader>();
		private HttpHeaderLinkedList<HttpUserAgentHeader> userAgent = new HttpHeaderLinkedList<HttpUserAgentHeader>();

		public HttpConnectionHeader Connection
		{
			get
			{
				return Get(connection);
			}
			set
			{
				Set(connection, value);
			}
		}

		public HttpContentLengthHeader ContentLength
		{
			get
			{
				return Get(contentLength);
			}
			set
			{
				Set(contentLength, value);
			}
		}

		public HttpDateHeader Date
		{
			get
			{
				return Get(date);
			}
			set
			{
				Set(date, value);
			}
		}

		public HttpHostHeader Host
		{
			get
			{
				return Get(host);
			}
			set
			{
				Set(host, value);
			}
		}

		public HttpReferrerHeader Referrer
		{
			get
			{
				return Get(referrer);
			}
			set
			{
				Set(referrer, value);
			}
		}

		public HttpUserAgentHeader UserAgent
		{
			get
			{
				return Get(userAgent);
			}
			set
			{
				Set(userAgent, value);
			}
		}
	}

	/// <summary>
	/// Response header set; unlike the others, Transfer-Encoding can hold several headers and is
	/// exposed as its whole list.
	/// </summary>
	[Serializable]
	class HttpResponseHeaders : HttpHeaders
	{
		private HttpHeaderLinkedList<HttpConnectionHeader> connection = new HttpHeaderLinkedList<HttpConnectionHeader>();
		private HttpHeaderLinkedList<HttpContentLengthHeader> contentLength = new HttpHeaderLinkedList<HttpContentLengthHeader>();
		private HttpHeaderLinkedList<HttpContentTypeHeader> contentType = new HttpHeaderLinkedList<HttpContentTypeHeader>();
		private HttpHeaderLinkedList<HttpDateHeader> date = new HttpHeaderLinkedList<HttpDateHeader>();
		private HttpHeaderLinkedList<HttpLocationHeader> location = new HttpHeaderLinkedList<HttpLocationHeader>();
		private HttpHeaderLinkedList<HttpServerHeader> server = new HttpHeaderLinkedList<HttpServerHeader>();
		private HttpHeaderLinkedList<HttpTransferEncodingHeader> transferEncoding = new HttpHeaderLinkedList<HttpTransferEncodingHeader>();

		public HttpConnectionHeader Connection
		{
			get
			{
				return Get(connection);
			}
			set
			{
				Set(connection, value);
			}
		}

		public HttpContentLengthHeader ContentLength
		{
			get
			{
				return Get(contentLength);
			}
			set
			{
				Set(contentLength, value);
			}
		}

		public HttpContentTypeHeader ContentType
		{
			get
			{
				return Get(contentType);
			}
			set
			{
				Set(contentType, value);
			}
		}

		public HttpDateHeader Date
		{
			get
			{
				return Get(date);
			}
			set
			{
				Set(date, value);
			}
		}

		public HttpLocationHeader Location
		{
			get
			{
				return Get(location);
			}
			set
			{
				Set(location, value);
			}
		}

		public HttpServerHeader Server
		{
			get
			{
				return Get(server);
			}
			set
			{
				Set(server, value);
			}
		}

		/// <summary>
		/// Returns the live list, so callers add or read every transfer encoding directly instead
		/// of through Get and Set.
		/// </summary>
		public HttpHeaderLinkedList<HttpTransferEncodingHeader> TransferEncodings
		{
			get
			{
				return transferEncoding;
			}
		}
	}

	[Serializable]
	class HttpConnectionHeader : HttpHeader
	{
		/// <summary>
		/// A new header says Keep-Alive until ConnectionType or Value changes it.
		/// </summary>
		private HttpConnectionType connectionType = HttpConnectionType.KeepAlive;

		public HttpConnectionHeader()
			: base("Connection")
		{ }

		/// <summary>
		/// Found by reflection in HttpHeaderManager and HttpHeaders; each header class keeps this
		/// name equal to the one passed to its base constructor.
		/// </summary>
		public static string GetName()
		{
			return "Connection";
		}

		public HttpConnectionType ConnectionType
		{
			get
			{
				return connectionType;
			}
			set
			{
				connectionType = value;
			}
		}

		public override string Value
		{
			get
			{
				switch (connectionType)
				{
					case HttpConnectionType.KeepAlive:
						return "Keep-Alive";
					case HttpConnectionType.Close:
						return "Close";
					default:
						// Reached for any enum value that has no case above.
						throw new CrawlerException(string.Format("Connection type {0} does not have a string representation.", connectionType));
				}
			}
			set
			{
				// Parsed without regard to case, so "close" and "CLOSE" both give Close; any other
				// token throws CrawlerException.
				switch (value.ToLowerInvariant())
				{
					case "keep-alive":
						connectionType = HttpConnectionType.KeepAlive;
						break;
					case "close":
						connectionType = HttpConnectionType.Close;
						break;
					default:
						throw new CrawlerException(string.Format("Connection type {0} is not supported.", value));
				}
			}
		}
	}

	[Serializable]
	class HttpContentLengthHeader : HttpHeader
	{
		private int contentLength = 0;

		public HttpContentLengthHeader()
			: base("Content-Length")
		{ }

		public static string GetName()
		{
			return "Content-Length";
		}

		public int Length
		{
			get
			{
				return contentLength;
			}
			set
			{
				contentLength = value;
			}
		}

		public override string Value
		{
			get
			{
				// A zero or negative length reads as null, so it is treated as no value rather
				// than "0".
				return contentLength > 0 ? contentLength.ToString() : null;
			}
			set
			{
				// Null resets the length to 0; non-numeric text makes int.Parse throw
				// FormatException.
				contentLength = value != null ? int.Parse(value) : 0;
			}
		}
	}

	[Serializable]
	class HttpContentTypeHeader : HttpHeader
	{
		private static System.Text.RegularExpressions.Regex mediaTypeRegex;
		private string mediaType = null;
		private string mediaSubtype = null;
		private Dictionary<string, string> parameters = new Dictionary<string, string>();
		private string encoding = null;

		public HttpContentTypeHeader()
			: base("Content-Type")
		{ }

		public static string GetName()
		{
			return "Content-Type";
		}

		static HttpContentTypeHeader()
		{
			// Anchored on both ends: a token, an optional "/subtype" token, then zero or more
			// parameters, each after a semicolon and at least one whitespace character. For
			// "text/html; charset=utf-8" mediaType is "text", mediaSubtype "html" and parameters
			// "; charset=utf-8".
			mediaTypeRegex = new System.Text.RegularExpressions.Regex(
				string.Format("^(?<mediaType>{0})(/(?<mediaSubtype>{0}))?(?<parameters>(;\\s+{1})*)$",
				HttpRegex.HttpToken,
				HttpRegex.HttpParameter),
				System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
		}

		public string MediaType
		{
			get
			{
				return mediaType;
			}
			set
			{
				mediaType = value;
			}
		}

		public string MediaSubtype
		{
			get
			{
				return mediaSubtype;
			}
			set
			{
				mediaSubtype = value;
			}
		}

		public string Encoding
		{
			get
			{
				return encoding;
			}
			set
			{
				encoding = value;
			}
		}

		/// <summary>
		/// "text" when there is no subtype, otherwise "text/html".
		/// </summary>
		public string FullMediaType
		{
			get
			{
				if (mediaSubtype == null)
					return mediaType;
				else
					return string.Format("{0}/{1}", mediaType, mediaSubtype);
			}
		}

		public override string Value
		{
			get
			{
				// Only charset is written back; any other parsed parameter is left out, so
				// "text/html; charset=utf-8; level=1" reads back as "text/html; charset=utf-8".
				if (encoding == null)
					return FullMediaType;
				else
					return string.Format("{0}; charset={1}", FullMediaType, encoding);
			}
			set
			{
				System.Text.RegularExpressions.Match match = mediaTypeRegex.Match(value);

				// A value the pattern rejects is ignored, and the header keeps its previous
				// contents.
				if (match.Success)
				{
					mediaType = match.Groups["mediaType"].Value;

					if (match.Groups["mediaSubtype"].Value != string.Empty)
					{
						mediaSubtype = match.Groups["mediaSubtype"].Value;
					}
					else
					{
						mediaSubtype = null;
					}

					string parametersString = match.Groups["parameters"].Value;
					// The captured text begins with a semicolon, so the empty piece before it is
					// removed; "; a=1; b=2" splits into " a=1" and " b=2".
					string[] parametersAry = parametersString.Split(new char[1] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					string trimmedParameter;

					// Cleared so parameters of an earlier value do not remain.
					parameters.Clear();

					foreach (string parameter in parametersAry)
					{
						trimmedParameter = parameter.Trim();
						// Splits at the first '=' only, so "a=b=c" stores key "a" and value "b=c";
						// a repeated parameter name makes Dictionary.Add throw.
						parameters.Add(trimmedParameter.Substring(0, trimmedParameter.IndexOf('=')), trimmedParameter.Substring(trimmedParameter.IndexOf('=') + 1));
					}

					// Case-sensitive lookup; when no charset is present TryGetValue sets encoding
					// to null, clearing any earlier one.
					parameters.TryGetValue("charset", out encoding);
				}
			}
		}
	}

	[Serializable]
	class HttpDateHeader : HttpHeader
	{
		[NonSerialized]
		private static string[] months;
		[NonSerialized]
		private static string[] weekdays;
		private static System.Text.RegularExpressions.Regex rfcDate;
		private static System.Text.RegularExpressions.Regex ansiDate;
		/// <summary>
		/// Starts at the current UTC time and is replaced only when the setter parses a value.
		/// </summary>
		private DateTime date;

		public HttpDateHeader()
			: base("Date")
		{
			date = DateTime.UtcNow;
		}

		public static string GetName()
		{
			return "Date";
		}

		static HttpDateHeader()
		{
			months = new string[12] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
			weekdays = new string[7] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

			// The RFC 1123 and RFC 850 forms: weekday (short or full), day, month, year of two to
			// four digits and time, separated by spaces or hyphens and ending in GMT or UTC.
			// Groups 1 to 6 are day, month, year, hour, minute, second.
			rfcDate = new System.Text.RegularExpressions.Regex(@"^(?:Mon(?:day)?|Tue(?:sday)?|Wed(?:nesday)?|Thu(?:rsday)?|Fri(?:day)?|Sat(?:urday)?|Sun(?:day)?),?\s+(\d{1,2})(?:\s+|-)(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)(?:\s+|-)(\d{2,4})\s+(\d{1,2}):(\d{1,2}):(\d{1,2})\s+(?:GMT|UTC)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
			// The asctime form, where the month comes before the day and the four-digit year comes
			// last, so its group numbers differ from those above.
			ansiDate = new System.Text.RegularExpressions.Regex(@"^(?:Mon|Tue|Wed|Thu|Fri|Sat|Sun)\s+(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)\s+(\d{1,2})\s+(\d{1,2}):(\d{1,2}):(\d{1,2})\s+(\d{4})$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
		}

		private int GetMonth(string month)
		{
			string abbr = month.Substring(0, 3);

			// Returns a month from 1 to 12, ignoring case as the date patterns do.
			return Array.FindIndex(months, m => m.Equals(abbr, StringComparison.OrdinalIgnoreCase)) + 1;
		}

		public override string Value
		{
			get
			{
				// The "r" format writes the value as is in RFC 1123 form without converting to
				// UTC, so the stored date is kept in UTC.
				return date.ToString("r");
			}
			set
			{
				// The RFC form is tried first and asctime second; text matching neither leaves the
				// previous date in place.
				System.Text.RegularExpressions.Match match = rfcDate.Match(value);

				int day, month, year, hour, minute, second;

				if (match.Success)
				{
					day = int.Parse(match.Groups[1].Value);
					month = GetMonth(match.Groups[2].Value);
					// A two-digit year of the RFC 850 form: "94" becomes 1994, "05" 2005.
					year = int.Parse(match.Groups[3].Value);
					if (year < 100) year += year < 50 ? 2000 : 1900;
					hour = int.Parse(match.Groups[4].Value);
					minute = int.Parse(match.Groups[5].Value);
					second = int.Parse(match.Groups[6].Value);

					// An impossible date such as day 31 in a 30-day month makes the DateTime
					// constructor throw ArgumentOutOfRangeException.
					date = new DateTime(year, month, day, hour, minute, second);
				}
				else
				{
					match = ansiDate.Match(value);

					if (match.Success)
					{
						month = GetMonth(match.Groups[1].Value);
						day = int.Parse(match.Groups[2].Value);
						hour = int.Parse(match.Groups[3].Value);
						minute = int.Parse(match.Groups[4].Value);
						second = int.Parse(match.Groups[5].Value);
						year = int.Parse(match.Groups[6].Value);

						date = new DateTime(year, month, day, hour, minute, second);
					}
				}
			}
		}
	}

	[Serializable]
	class HttpHostHeader : HttpHeader
	{
		private string host;

		public HttpHostHeader()
			: base("Host")
		{ }

		public static string GetName()
		{
			return "Host";
		}

		public Uri Uri
		{
			set
			{
				// The host name, with the port when it is not the scheme's default.
				host = value.Authority;
			}
		}

		public override string Value
		{
			get
			{
				return host;
			}
			set
			{
				host = value;
			}
		}
	}

	[Serializable]
	class HttpLocationHeader : HttpHeader
	{
		private string uri;

		public HttpLocationHeader()
			: base("Location")
		{ }

		public static string GetName()
		{
			return "Location";
		}

		/// <summary>
		/// A relative Location such as "/next" is resolved against baseUri; an absolute one
		/// replaces it.
		/// </summary>
		public Uri GetUri(Uri baseUri)
		{
			return new Uri(baseUri, uri);
		}

		public override string Value
		{
			get
			{
				return uri;
			}
			set
			{
				uri = value;
			}
		}
	}

	[Serializable]
	class HttpReferrerHeader : HttpHeader
	{
		private Uri uri;

		public HttpReferrerHeader()
			: base("Referer")
		{ }

		public static string GetName()
		{
			return "Referer";
		}

		public Uri Url
		{
			get
			{
				return uri;
			}
			set
			{
				uri = value;
			}
		}

		public override string Value
		{
			get
			{
				return uri != null ? uri.ToString() : null;
			}
			set
			{
				// Requires an absolute URI; a relative or malformed value throws
				// UriFormatException.
				uri = value != null ? new Uri(value) : null;
			}
		}
	}
}
