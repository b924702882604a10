using System;

namespace Crawler
{
    /// <summary>
    /// Test filter that alterbatively selects it's left and right inputs to govern it's output
    /// </summary>
    [InputConsumer("left", typeof(Uri))]
    [InputConsumer("right", typeof(Uri))]
    [OutputProducer("result", typeof(Uri))]
    internal class SelectorFilter : SynchronousComplexFilter
    {
        private const int count = 2;

        /// <summary>
        /// Gets called when a consumable item arrives
        /// </summary>
        override protected void Filter()
        {
            // Alternates on each call: even calls take the left input and odd calls take the
            // right. The index is kept between calls.
            switch (i)
            {
                case 0:
                    result = left;
                    break;
                case 1:
                    result = right;
                    break;
            }

            // The index wraps at count; raising count needs a matching case, or the result keeps
            // its previous value.
            if (++i >= count)
                i = 0;
        }

        [InputProperty("left")]
        public Uri left = null;
        [InputProperty("right")]
        public Uri right = null;
        [OutputProperty("result")]
        public Uri result;

        int i = 0;

    }
}
