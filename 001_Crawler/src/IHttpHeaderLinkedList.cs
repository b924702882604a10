/*
 * Adds a header to the end of a list through AutocastAddLast.
 */
namespace Crawler
{
	interface IHttpHeaderLinkedList
	{
		void AutocastAddLast(HttpHeader header);
	}
}
