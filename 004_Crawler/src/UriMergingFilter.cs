using System;
using System.Collections.Generic;

namespace Crawler
{
    /// <summary>
    /// Test filter that merges it's left and right inputs to create it's output
    /// </summary>
    [InputConsumer("left", typeof(Uri))]
    [InputConsumer("right", typeof(Uri))]
    [OutputProducer("result", typeof(Uri))]
    internal class MergingFilter : SynchronousComplexFilter
    {
        protected Uri left = null;
        protected Uri right = null;

        [InputProperty("left")]
        virtual public Uri Left { get { return null; } set { left = null; } }
        [InputProperty("right")]
        virtual public Uri Right { get { return null; } set { left = null; } }
        [OutputProperty("result")]
        public List<Uri> result = new List<Uri>();

        /// <summary>
        /// Gets called when a consumable item arrives
        /// </summary>
        override protected void Filter()
        {
            // The list is never cleared, so it grows by two entries on every call.
            result.Add(left);
            result.Add(right);
        }
    }

    /// <summary>
    /// A filter derived from the test filter that merges it's left and right inputs to create it's output
    /// </summary>
    internal class DerivedMergingFilter : MergingFilter
    {
        /// <summary>
        /// Overrides the properties so that the bound inputs reach the fields that Filter adds to
        /// the result.
        /// </summary>
        override public Uri Left { get { return left; } set { left = value; } }
        override public Uri Right { get { return right; } set { right = value; } }
    }
}
