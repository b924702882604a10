/*
 * Per-host count of processed documents: read it, raise it, lower it.
 */
namespace Crawler
{
	interface IProcessedDocumentCounter
	{
		int GetProcessedDocumentCount(int hostId);
		int IncProcessedDocumentCount(int hostId);
		int DecProcessedDocumentCount(int hostId);
	}
}
