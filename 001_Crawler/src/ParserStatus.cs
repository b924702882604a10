/*
 * Whether a parser is still parsing or is ready.
 */
namespace Crawler
{
	enum ParserStatus
	{
		Parsing,
		Ready
	}
}
