namespace Crawler
{
    /// <summary>
    /// This is a simple struct holding a pair of values
    /// </summary>
    /// <typeparam name="U">The left-type of the pair.</typeparam>
    /// <typeparam name="V">The right-type of the pair.</typeparam>
    public struct Pair<U, V>
    {
        /// <summary>
        /// First value of the pair.
        /// </summary>
        public U First;
        /// <summary>
        /// Second value of the pair.
        /// </summary>
        public V Second;

        /// <summary>
        /// Initializes a new instance of a pair.
        /// </summary>
        /// <param name="left">First value in the pair.</param>
        /// <param name="right">Second value in the pair.</param>
        public Pair(U left, V right)
        {
            // A value type: assigning or passing a pair copies both fields, so changing First or
            // Second on a copy leaves the original unchanged.
            First = left;
            Second = right;
        }
    }

}
