using System;
using System.Text.RegularExpressions;

namespace Crawler {
////////////////////////////////////////////////////////////////////////
// SecondaryHostProvider
/// <summary>
/// This class is a secondary host handling service for hostowners that needs to concentrate
/// multiple servers into one. It removes servers with tertiary domains.
/// </summary>
////////////////////////////////////////////////////////////////////////
internal class SecondaryHostProvider : CachedHostProvider {
	/// <summary>
	/// The pattern is anchored with ^, so the whole match starts at 0 and the group index is also
	/// valid inside Groups[0].Value.
	/// </summary>
	private static string RemoveTertiaryDomain(Match m) {
		return m.Groups[0].Value.Remove(m.Groups[1].Index,m.Groups[1].Length);
	}

	protected override string GetCacheKeyForHostName(string hostName) {
		// A name directly under a two-part country suffix such as co.uk is kept whole.
		return Regex.Replace(
			hostName,
			@"^[a-z]+:/*(([a-z0-9\-]+\.)+)(?!(?:co|com|net|org|ac|edu|gov)\.[a-z]{2}(?:\:\d+)?$)[a-z0-9\-]+\.(?:(?:co|com|net|org|ac|edu|gov)\.)?[a-z0-9\-]+(\:\d+)?$",
			RemoveTertiaryDomain,
			RegexOptions.Compiled|RegexOptions.CultureInvariant|RegexOptions.IgnoreCase
		);
	}
}
}// namespace Crawler
