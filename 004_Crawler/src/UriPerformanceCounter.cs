using System;

namespace Crawler
{
    /// <summary>
    /// A consumer that calculates processing performance in number of consumptions per perios
    /// </summary>
    [InputConsumer(typeof(Uri))]
    internal class UriPerformanceCounter : SimpleConsumer<Uri>
    {
        private int hitCount = 0;
        private DateTime time = DateTime.Now;

        /// <summary>
        /// The consumption virtual function
        /// </summary>
        /// <param name="uri">the URI to consume</param>
        override protected void Consume(Uri uri)
        {
            // The tick count is logged on the 10001st consumption, because the counter is
            // incremented before the comparison, and then the window restarts.
            if (++hitCount > 10000)
            {
                TimeSpan delta = DateTime.Now - time;
                // The elapsed time is written as raw ticks, where one tick is 100 nanoseconds;
                // 20,000,000 ticks is two seconds.
                LogStatusMessage(string.Format("{0}", delta.Ticks));
                hitCount = 0;
                time = DateTime.Now;
            }
        }
    }
}
