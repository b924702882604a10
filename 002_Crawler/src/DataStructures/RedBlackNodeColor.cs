/*
 * Defines the two node colours, with red as 0 and black as 1.
 */
namespace DataStructures
{
    public enum RedBlackNodeColor
	{
		Red		= 0,
		Black	= 1
	}
}
