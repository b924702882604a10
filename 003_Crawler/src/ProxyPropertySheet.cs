/*
 * Serializable, read-only description of one client proxy: the client's Guid, its address and the
 * item type, filled in through ClientProxy.FillProperties for both sender and receiver proxies.
 */
using System;
using System.ComponentModel;

namespace Crawler
{
    [Serializable]
    class ProxyPropertySheet<T> : ComponentPropertySheet
    {
        Guid uid;
        Uri uri;

        [Category("Client")]
        [ReadOnly(true)]
        [Description("The unique identifier of the client the proxy connects to.")]
        public Guid ClientUid
        {
            get { return uid; }
            set { uid = value; }
        }

        /// <summary>
        /// Stays null until the client connection exposes an IP remote endpoint.
        /// </summary>
        [Category("Client")]
        [ReadOnly(true)]
        [Description("The URL of the client the proxy connects to.")]
        public Uri ClientUrl
        {
            get { return uri; }
            set { uri = value; }
        }

        [Category("Items")]
        [ReadOnly(true)]
        [Description("The type of items this proxy handles.")]
        public Type ItemType
        {
            get { return typeof(T); }
        }
    }
}
