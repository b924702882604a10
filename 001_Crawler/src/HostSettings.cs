/*
 * Serializable per-host crawl options whose constructor fills in the defaults used when a Host is
 * created without explicit settings.
 */
using System;

namespace Crawler {
	[Serializable]
	internal class HostSettings {
		Priority priority;
		int maxAttempts;
		int followQueryString;
		UrlFilterRules filterRules;
		bool obeyRobotsTxt;

		public Priority Priority { get { return this.priority; } set { this.priority = value; } }
		public int MaxAttempts { get { return this.maxAttempts; } set { this.maxAttempts = value; } }
		public int FollowQueryString { get { return this.followQueryString; } set { this.followQueryString = value; } }
		public UrlFilterRules FilterRules { get { return this.filterRules; } set { this.filterRules = value; } }
		public bool ObeyRobotsTxt { get { return this.obeyRobotsTxt; } set { this.obeyRobotsTxt = value; } }

		public HostSettings() {
			this.priority = Crawler.Priority.Normal;
			// Defaults are Normal priority, three attempts, a FollowQueryString value of 1 and
			// obeying robots.txt.
			this.maxAttempts = 3;
			this.followQueryString = 1;
			// Each settings object gets its own new UrlFilterRules instance.
			this.filterRules = new UrlFilterRules( true );
			this.obeyRobotsTxt = true;
		}
	}
}
