using System;

namespace Crawler
{
    /// <summary>
    /// A generator that always produces the same sample URI
    /// </summary>
    [OutputProducer(typeof(Uri))]
    internal class UriGenerator : SimpleProducer<Uri>
    {
        RandomUriBuilder builder = new RandomUriBuilder();
        /// <summary>
        /// The same instance is returned on every call; the builder field is never used in this
        /// class.
        /// </summary>
        Uri sampleUri = new Uri("http://www.sample-host.example/home");

        /// <summary>
        /// The production virtual function
        /// </summary>
        /// <returns>the produced URI</returns>
        override protected Uri Produce()
        {
            return sampleUri;
        }
    }

    /// <summary>
    /// A generator that generates a (random) URI string with delay
    /// </summary>
    [OutputProducer(typeof(Uri))]
    internal class DelayedUriGenerator : SimpleProducer<Uri>
    {
        private System.Random random = new System.Random();
        RandomUriBuilder builder = new RandomUriBuilder();

        /// <summary>
        /// The production virtual function
        /// </summary>
        /// <returns>the produced URI</returns>
        override protected Uri Produce()
        {
            // Waits between 0 and 999 milliseconds before each random URI is built.
            System.Threading.Thread.Sleep(random.Next(1000));
            return builder.BuildRandomUri();
        }
    }
}
