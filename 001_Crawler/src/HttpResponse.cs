/*
 * Holds one HTTP reply that is built up in steps. The Uri constructor seeds Content-Type with a
 * guess from the URL's file extension, ParseResponseStatusLine fills the status code and phrase,
 * and ParseHeaderLine adds each recognised header to the shared headers collection. Body is
 * assigned from outside. Success only compares the code with 400, so it is true while no status
 * line has been parsed and the code is still 0.
 */
using System;
using System.Text.RegularExpressions;

namespace Crawler
{
	/// <summary>
	/// Base class for getting reply form request and parsing it
	/// </summary>
	[Serializable]
	class HttpResponse
	{
		private int statusCode;
		private string responsePhrase;
		

		#region Response
		/// <summary>
		/// Get response status code
		/// </summary>
		public int StatusCode { get { return statusCode; } }

		/// <summary>
		/// Get response status. Should be true if all is OK, otherwise false.
		/// </summary>
		public bool Success { get { return statusCode < 400; } }

		/// <summary>
		/// Get response string
		/// </summary>
		public string ResponsePhrase { get { return responsePhrase; } }


		public HttpResponseHeaders Headers
		{
			get { return headers; }
			set { headers = value; }
		}

        public string Body
        {
            get { return body; }
            set { body = value; }
        }
        #endregion

        private HttpResponseHeaders headers = new HttpResponseHeaders();
		/// <summary>
		/// Response body content.
		/// </summary>
		private string body = null;

		public HttpResponse()
		{
		}

        private static HttpContentTypeHeader PredictMimeType(Uri url)
        {
            string mediaType, mediaSubType;

            // Uri.Segments excludes the query, so "/shop/page.php?id=1" gives "php". A trailing
            // slash stays in the segment, so "/dir.v2/" gives "v2/" and falls to octet-stream,
            // while "/" has no dot and counts as HTML.
            string lastSegment = url.Segments[url.Segments.Length - 1];
            int dotIndex = lastSegment.LastIndexOf('.');

            // The extension is lower-cased, so "Logo.PNG" maps to image/png; a name ending in a
            // dot or having no dot gives the empty extension, which is treated as HTML.
            string ext = dotIndex >= 0 ? lastSegment.Substring(dotIndex + 1).ToLowerInvariant() : "";
            switch (ext)
            {
                case "":
                case "htm":
                case "html":
                case "shtm":
                case "shtml":
                case "php":
                case "php3":
                case "phtml":
                case "asp":
                case "aspx":
                case "jsp":
                case "jhtml":
                    mediaType = "text";
                    mediaSubType = "html";
                    break;

                case "css":
                    mediaType = "text";
                    mediaSubType = "css";
                    break;

                case "js":
                    mediaType = "application";
                    mediaSubType = "x-javascript";
                    break;

                case "txt":
                    mediaType = "text";
                    mediaSubType = "plain";
                    break;

                case "xml":
                case "xslt":
                    mediaType = "text";
                    mediaSubType = "xml";
                    break;

                case "bmp":
                    mediaType = "image";
                    mediaSubType = "bmp";
                    break;

                case "gif":
                    mediaType = "image";
                    mediaSubType = "gif";
                    break;

                case "jpg":
                case "jpeg":
                    mediaType = "image";
                    mediaSubType = "jpeg";
                    break;

                case "png":
                    mediaType = "image";
                    mediaSubType = "png";
                    break;

                case "tif":
                case "tiff":
                    mediaType = "image";
                    mediaSubType = "tiff";
                    break;

                case "pdf":
                    mediaType = "application";
                    mediaSubType = "pdf";
                    break;

                case "rtf":
                    mediaType = "application";
                    mediaSubType = "rtf";
                    break;

                case "doc":
                    mediaType = "application";
                    mediaSubType = "msword";
                    break;

                case "ppt":
                    mediaType = "application";
                    mediaSubType = "powerpoint";
                    break;

                case "xls":
                    mediaType = "application";
                    mediaSubType = "vnd.ms-excel";
                    break;

                default:
                    mediaType = "application";
                    mediaSubType = "octet-stream";
                    break;
            }


			HttpContentTypeHeader type = new HttpContentTypeHeader();
			type.MediaType = mediaType;
			type.MediaSubtype = mediaSubType;
			return type;
        }

        /// <summary>
        /// Seeds a guessed Content-Type before any header is parsed; the parameterless constructor
        /// leaves the headers without this guess.
        /// </summary>
        public HttpResponse(Uri baseUrl)
        {
            headers.ContentType = PredictMimeType(baseUrl);
        }

        public void ParseResponseStatusLine(string statusLine)
		{
			// The version separator is an unescaped dot and matches any character. "HTTP/1.1 404
			// Not Found" gives code 404 and phrase "Not Found", and a line that does not match
			// leaves the code and phrase unchanged.
			Regex re = new Regex(@"^HTTP/(\d+).(\d+)\s+(\d+)(\s+(\S.*?))?\s*$", RegexOptions.IgnoreCase|RegexOptions.Singleline|RegexOptions.CultureInvariant);
			Match m = re.Match(statusLine);

			if (m.Success)
			{
				int major = int.Parse(m.Groups[1].Value);
				int minor = int.Parse(m.Groups[2].Value);
				// A code too long for int makes int.Parse throw OverflowException.
				statusCode = int.Parse(m.Groups[3].Value);
				// With no phrase on the line, group 5 did not take part, so its Value is empty and
				// the phrase is set to the empty string.
				if (m.Groups[5] != null)
				{
					responsePhrase = m.Groups[5].Value;
				}
			}
		}

		public void ParseHeaderLine(string headerLine)
		{
			// A value must begin with a non-space character, so a line such as "X-Empty:" fails to
			// match and is dropped; "Content-Length: 512 " gives key "Content-Length" and value
			// "512".
			Regex re = new Regex(@"^([a-z0-9\-_]+):\s*(\S.*?)\s*$", RegexOptions.IgnoreCase|RegexOptions.Singleline|RegexOptions.CultureInvariant);
			Match m = re.Match(headerLine);

			if (m.Success)
			{
				string key = m.Groups[1].Value;
				string value = m.Groups[2].Value;
				
				// Names for which HttpHeaderManager returns null are skipped, so only headers it
				// knows reach the collection.
				HttpHeader header = HttpHeaderManager.CreateByName(key);
				if (header!=null)
				{
					header.Value = value;
					headers.AddByName(key,header);
				}
			}
		}
	}
}
