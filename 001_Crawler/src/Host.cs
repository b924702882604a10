/*
 * Represents one crawl target host with its numeric id, root URL and HostSettings. Both host-name
 * accessors are derived from that URL. The Pending flag is read and written under a lock on the
 * instance, so other threads can flip it safely.
 */
using System;

namespace Crawler {
	internal class Host {
		int id;
		Uri url;
		HostSettings settings;
		bool pending;

		public int Id { get { return this.id; } }
		public Uri Url { get { return this.url; } }
		public string HostName { get { return this.url.DnsSafeHost; } }
		public string FullHostName { get { return this.url.GetLeftPart( UriPartial.Authority ); } }
		public HostSettings Settings { get { return this.settings; } set { this.settings = value; } }
		public bool Pending { 
			get { lock( this ) { return pending; } }
			set { lock( this ) { this.pending = value; } }
		}

		public Host( int id, Uri url )
			: this( id, url, new HostSettings() ) { }

		public Host( int id, Uri url, HostSettings settings ) {
			this.id = id;
			this.url = url;
			this.settings = settings;
			// When no flag is passed, a host starts pending exactly when its settings have
			// ObeyRobotsTxt set, which defaults to true.
			this.pending = settings.ObeyRobotsTxt;
		}

		public Host( int id, Uri url, bool pending, HostSettings settings ) {
			this.id = id;
			this.url = url;
			this.settings = settings;
			this.pending = pending;
		}
	}
}
