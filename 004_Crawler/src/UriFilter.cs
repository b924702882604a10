using System.Collections.Generic;

namespace Crawler
{
    /// <summary>
    /// A simple filter that redistributes a consumed URI string
    /// </summary>
    [OutputProducer(typeof(System.Uri))]
    [InputConsumer(typeof(System.Uri))]
    internal class UriFilter : SimpleFilter<System.Uri, System.Uri>
    {
        /// <summary>
        /// The filtering function: copies its input to the output
        /// </summary>
        /// <param name="data">the URI consumed</param>
        /// <returns>the generated collection</returns>
        override protected IList<System.Uri> Filter(System.Uri data)
        {
            // Always returns exactly one element, the input itself, so each input yields one
            // output.
            List<System.Uri> uriList = new List<System.Uri>();
            uriList.Add(data);
            return uriList;
        }
    }
}
