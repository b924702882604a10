/*
 * Holds regex fragments for HTTP grammar elements. The static constructor sets them once, and they
 * are inserted into larger patterns, such as the product-token regex, through string.Format.
 */
namespace Crawler {
internal static class HttpRegex {
	public static string HttpText;
	public static string HttpSeparator;
	public static string HttpToken;
	public static string HttpQuotedString;
	public static string HttpComment;
	public static string HttpParameter;
	
	static HttpRegex() {
		HttpText="[\\x20-\\x7e]+";
		HttpSeparator="[ \\(\\)\\<\\>\\{\\}\\[\\]\\@\\,\\;\\:\\\\\\/\\?\\=\\t\\x22]";
		HttpToken="[^\\(\\)\\<\\>\\[\\]\\{\\}\\,\\;\\:\\\\\\/\\@\\?\\=\\t\\x00-\\x20\\x22\\u007f-\\uffff]+";
		HttpQuotedString="\\x22(?:[\\x20-\\x21\\x23-\\x7e]|\\\\[\\x00-\\x7f])*\\x22";
		HttpComment="\\((?:[^\\x00-\\x19\\x28\\x29\\u007f-\\uffff]|\\\\[\\x00-\\x7f])*\\)";
		// A parameter is a token, then "=", then either a token or a quoted string.
		HttpParameter=string.Format("{0}=(?:{0}|{1})",HttpToken,HttpQuotedString);
	}
}
}//Namespace Crawler
