/*
 * Two priority levels, High declared before Normal.
 */
namespace Crawler
{
	public enum Priority
	{
		High,
		Normal
	}
}
