namespace Crawler
{
	using System;
	using System.Text.RegularExpressions;


	/// <summary>
	/// This class contains a variety of services to be used by other components
	/// of the crawler engine.
	/// </summary>
	internal class UrlTools 
	{
		static private MatchEvaluator matchEvaluator;

		/// <summary>
		/// Removes the fragment part from an Uri.
		/// </summary>
		/// <param name="uri">The Uri to denormalize.</param>
		/// <returns>A new Uri without fragment, or the original if it has not.
		/// </returns>
		static public Uri RemoveFragment(Uri uri)
		{
			UriBuilder uriBuilder;

			// An Uri without a fragment is returned as the same instance, not a copy.
			if (uri.Fragment.Equals(string.Empty))
			{
				return uri;
			}
			else
			{
				uriBuilder = new UriBuilder(uri);
				uriBuilder.Fragment = "";
				return uriBuilder.Uri;
			}
		}

		/// <summary>
		/// Checks whether the specified url corresponds to a server.
		/// </summary>
		/// <param name="url">The url to check</param>
		/// <returns>Whether the url corresponds to a server.</returns>
		static public bool IsValidHost(Uri url)
		{
			// Only http and https addresses count as crawlable hosts.
			return url.Scheme == "http" || url.Scheme == "https";
		}

		/// <summary>
		/// Converts an unescaped url back to escape it again, but without
		/// causing confusion between % and %%.
		/// </summary>
		/// <param name="url">An unescaped url (containing % signs).</param>
		/// <returns>An escaped url.</returns>
		static public string DecodeExceptPer(string url)
		{
			// In some situations, we know that %2f correspond with
			// / preserved, but this is not necesary (just helps) so
			// never mind it if we are not decoding correctly.
			// Approach: match all [%][0-9a-f]{2} but [%](2f).
			string pattern = "%(?!2f)[0-9a-f]{2}";
			
			if (matchEvaluator == null)
			{
				matchEvaluator = new MatchEvaluator(MatchEvaluatorDelegate);
			}

			return Regex.Replace(url, pattern, matchEvaluator,
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		/// <summary>
		/// The MatchEvaluator delegate to this class.
		/// </summary>
		/// <param name="match">A successful regex match.</param>
		/// <returns>The string form of an ascii character, preserved.
		/// </returns>
		static private string MatchEvaluatorDelegate(Match match)
		{
			// Group 0 is the whole escape, for example "%41"; dropping the '%' leaves "41", which
			// is 65 in hex, giving 'A'. Each escape becomes one char with that code, so multi-byte
			// sequences are not combined.
			int x = Convert.ToInt32(match.Groups[0].Value.Substring(1), 16);
			char character = (char)x;
			return character.ToString();
		}

		/// <summary>
		/// Checks whether the specified host place is the URLs exculsion file.
		/// </summary>
		/// <param name="url">An URL.</param>
		/// <returns><b>True</b> if the URL is the exclusion file, otherwise
		/// the method will return <b>false</b>.</returns>
		static public bool IsRobotsTxt(Uri url)
		{
			// Exact, case-sensitive comparison of the path; a query string does not change the
			// result.
			return url.LocalPath == @"/robots.txt";
		}
	}
}
