using System;

namespace Crawler
{
    /// <summary>
    /// A generator that is 'stimulated' to generate an URI string by putting an arbitrary object in its input
    /// </summary>
    [OutputProducer(typeof(Uri))]
    [InputConsumer(typeof(Uri))]
    internal class PseudoUriGenerator : AsynchronousComplexFilter
    {
        [InputProperty]
        public Uri ConsumedUri { set { GetItemAvailableSignal().Set(); } }

        RandomUriBuilder builder = new RandomUriBuilder();
        [OutputProperty]
        public Uri GeneratedUri { get { GetItemAvailableSignal().Set(); return builder.BuildRandomUri(); } }
    }
}
