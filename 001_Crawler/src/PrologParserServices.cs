/*
 * Cursor helpers for the robots.txt parser. Each one reads from p0 and, on success, writes the
 * position after what it consumed into its ref argument. Each returns a bool, so calls chain with
 * && and || as grammar alternatives.
 */
using System;


namespace Crawler
{
	static class PrologParserServices
	{
		public static bool StartsWith(string prefix, string data,
			int p0, ref int p1)
		{
			// On failure p1 is left unchanged.
			if (prefix.Length > (data.Length - p0))
			{
				return false;
			}

			for (int d = 0, p = p0; d < prefix.Length; ++d, ++p)
			{
				// Only the data side is lowercased, so only a lowercase prefix matches
				// case-insensitively.
				if (prefix[d] != Char.ToLowerInvariant(data[p]))
				{
					return false;
				}
			}

			p1 = p0 + prefix.Length;
			return true;
		}

		public static bool GetToken(ref string word, string data,
			int p0, ref int p1)
		{
			p1 = p0;
			while (p1 < data.Length && !Char.IsWhiteSpace(data, p1))
			{
				p1 = p1 + 1;
			}

			word = data.Substring(p0, p1 - p0);
			// An empty token returns false but still sets word to "".
			return p1 > p0;
		}

		public static bool SkipOptionalSpaces(string data, int p0, ref int p1)
		{
			p1 = p0;
			// Line breaks are not skipped here, so SkipLinefeed can still consume them; this
			// method always succeeds.
			while (p1 < data.Length &&
				data[p1] != '\n' && data[p1] != '\r' &&
				Char.IsWhiteSpace(data, p1))
			{
				p1 = p1 + 1;
			}

			return true;
		}

		static bool SkipLinefeedCharacters(string data, int p0, ref int p1)
		{
			p1 = p0;
			// Accepts "\n", "\r\n" or a lone "\r"; the caller must ensure p0 is inside data.
			if (data[p1] == '\n')
			{
				p1 = p1 + 1;
				return true;
			}
			else if (data[p1] == '\r')
			{
				if (data.Length <= (p1 = p1 + 1))
				{
					return true;
				}
				else
				{
					if (data[p1] == '\n')
					{
						p1 = p1 + 1;
					}

					return true;
				}
			}

			return false;
		}

		public static bool SkipLinefeed(string data, int p0, ref int p1)
		{
			if (data.Length <= p0)
			{
				return false;
			}

			return SkipLinefeedCharacters(data, p0, ref p1);
		}

		public static bool SkipOptionalLinefeed(string data, int p0, ref int p1)
		{
			if (data.Length <= p0)
			{
				p1 = p0;
				return true;
			}

			if (!SkipLinefeedCharacters(data, p0, ref p1))
			{
				p1 = p0;
			}

			return true;
		}

		public static bool SkipLine(string data, int p0, ref int p1)
		{
			while (p0 < data.Length &&
				data[p0] != '\n' && data[p0] != '\r')
			{
				p0 ++;
			}

			// Reaching the end of data counts as a skipped line.
			if (p0 >= data.Length)
			{
				p1 = p0;
				return true;
			}

			return SkipLinefeedCharacters(data, p0, ref p1);
		}
	}
}
