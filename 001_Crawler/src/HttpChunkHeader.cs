/*
 * Parses and formats a chunk-size line: a hexadecimal size, then optional "; name=value"
 * extensions.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Crawler
{
	[Serializable]
	class HttpChunkHeader : HttpHeader
	{
		static Regex chunkRegex;

		private int size;
		private Dictionary<string, string> extensions = new Dictionary<string, string>();

		static HttpChunkHeader()
		{
			// Built once for the type; the anchors make the whole trimmed line match, group 1
			// captures the size token and group 2 every parameter after it.
			chunkRegex = new Regex(
				string.Format(
					@"^({0})((?:;\s*{1})*)$",
					HttpRegex.HttpToken,
					HttpRegex.HttpParameter),
				RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
		}

		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public override string Value
		{
			get
			{
				// The size in hexadecimal, then each extension as "; name=value".
				string value = size.ToString("x");
				// For example, size 26 with extension ext=1 reads as "1a; ext=1".
				foreach (KeyValuePair<string, string> extension in extensions)
				{
					value += string.Format("; {0}={1}", extension.Key, extension.Value);
				}
				return value;
			}
			set
			{
				// A line that does not match leaves both size and extensions as they were.
				Match m = chunkRegex.Match(value.TrimEnd());
				
				if (m.Success)
				{
					// Parsed as hexadecimal, so "1a" gives 26.
					size = int.Parse(m.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
					
					extensions.Clear();

					if (m.Groups[2].Value != string.Empty)
					{
						string[] pairs = m.Groups[2].Value.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
						foreach (string pair in pairs)
						{
							string extension = pair.Trim();
							// Splits at the first '=', so a value may itself contain '='; a
							// repeated extension name makes Add throw.
							extensions.Add(extension.Substring(0, extension.IndexOf('=')), extension.Substring(extension.IndexOf('=') + 1));
						}
					}
				}
			}
		}
	}
}
