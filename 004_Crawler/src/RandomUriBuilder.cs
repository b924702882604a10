using System;

namespace Crawler
{
    class RandomUriBuilder
    {
        /// <summary>
        /// One instance is kept for all calls, so each URI draws the next values from the same
        /// sequence.
        /// </summary>
        private Random random = new Random();

        public Uri BuildRandomUri()
        {
            var builder = new UriBuilder();
            builder.Scheme = Uri.UriSchemeHttp;
            builder.Host = random.Next().ToString() + ".example.com";
            builder.Path = random.Next().ToString() + ".txt";
            return builder.Uri;

        }
    }
}
