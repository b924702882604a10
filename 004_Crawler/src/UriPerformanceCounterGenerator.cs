using System;

namespace Crawler
{
    /// <summary>
    /// Uri provider to be accessed by all it's dependents
    /// </summary>
    internal class UriProvider : AutoDisposingProvider
    {
        /// <summary>
        /// One builder is shared by every component bound to this provider.
        /// </summary>
        private RandomUriBuilder builder = new RandomUriBuilder();
        public Uri BuildUri()
        {
            return builder.BuildRandomUri();
        }
    }

    /// <summary>
    /// A generator that implements it's own control loop to calculate processing performance in number of consumptions per perios
    /// </summary>
    [DataConsumer(typeof(UriProvider))]
    internal class UriGeneratorPerformanceCounter : GenericThreadedComponent
    {
        private int hitCount = 0;
        private DateTime time = DateTime.Now;

        private UriProvider provider;
        [ProviderBindingProperty]
        public UriProvider Provider { set { provider = value; } }

        /// <summary>
        /// The data processing loop
        /// </summary>
        override protected void Execute()
        {
            // Builds URIs until the thread state leaves Running and discards each one, so only the
            // cost of generation is measured.
            while (componentThreadState == ComponentThreadState.Running)
            {
                Uri uri = provider.BuildUri();

                // Uses the same window as the consumer counter: the report comes after 10001
                // builds, giving comparable tick figures.
                if (++hitCount > 10000)
                {
                    TimeSpan delta = DateTime.Now - time;
                    LogStatusMessage(string.Format("{0}", delta.Ticks));
                    hitCount = 0;
                    time = DateTime.Now;
                }
            }
        }
    }
}
