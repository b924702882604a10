/*
 * Collects consumed items into batches of twenty and passes each full batch to an embedded
 * NetworkSender, whose remote connector and reply address the two properties forward to. Consume
 * and Dispose share the buffer and its fill count under one lock.
 */
using System;

namespace Crawler
{
    public class CombiningNetworkSender<T>
        : GenericMultiConsumer<T>
    {
        [EmbeddedComponent]
        NetworkSender sender = null;

        int elements = 0;
        T[] items = new T[maximumElementCount];
        const int maximumElementCount = 20;

        [OutputConnectorBindingProperty]
        public Uri RemoteConnector
        {
            set
            {
                this.sender.RemoteConnector = value;
            }
        }

        public Uri ReplyAddress
        {
            get
            {
                return this.sender.ReplyAddress;
            }
            set
            {
                this.sender.ReplyAddress = value;
            }
        }

        protected override void Consume(T item)
        {
            lock (this.items)
            {
                this.items[this.elements] = item;

                // The twentieth item raises elements from 19 to 20, so the whole buffer is sent
                // and the count restarts at 0; later items then overwrite slots from the start.
                if (++this.elements >= maximumElementCount)
                {
                    this.sender.Send(this.items);
                    this.elements = 0;
                }
            }
        }

        public override void Dispose()
        {
            // Items of a partial batch are sent before the sender closes, once the component has
            // stopped; the Dispose that follows Execute at start, while it runs, keeps them for
            // the next batch.
            lock (this.items)
            {
                if (this.elements > 0 && this.sender != null && componentThreadState != ComponentThreadState.Running)
                {
                    // Only the filled prefix is sent, so with 7 pending items Send gets a
                    // 7-element array rather than 20 slots with stale entries.
                    T[] rest = new T[this.elements];
                    Array.Copy(this.items, rest, this.elements);
                    this.sender.Send(rest);
                    this.elements = 0;
                }
            }

            if (this.sender != null)
            {
                this.sender.Dispose();
            }
            
            base.Dispose();
        }
    }
    [OutputProducer(typeof(Uri))]
    [InputConsumer(typeof(Uri))]
    public class CombiningNetworkUriSender
        : CombiningNetworkSender<Uri>
    {

    }
}
