/*
 * Ordered slots, First through Last, around the robots.txt filtering step.
 */
namespace Crawler
{
	enum FilterRulePosition
	{
		First,
		BeforeRobotsTxt,
		RobotsTxt,
		AfterRobotsTxt,
		Last
	}
}
