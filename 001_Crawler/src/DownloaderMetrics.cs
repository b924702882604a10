/*
 * Keeps the downloader's last URL, last download status and connected IP as serializable metrics,
 * each in a private field behind a public property.
 */
using System;
using System.ComponentModel;		// [ReadOnly(true)], [Description(..)]
using System.Collections.Generic;	// Dictionary

namespace Crawler {
	/// <summary>
	/// Part of client metrics containing downloader-specific information.
	/// </summary>
	[Serializable]
	class DownloaderMetrics: Metrics {
		/// <summary>
		/// ReadOnly(true) only stops editing in property-grid style designers; code can still
		/// assign through the public setter.
		/// </summary>
		[ReadOnly(true),
		 Description("URL of the last page that has been or is being downloaded.")]
		public Uri Url {
			get { return url; }
			set { url = value; }
		}

		[ReadOnly(true),
		 Description("HTTP status of the last finished download.")]
		public DownloadStatus Status {
			get { return status; }
			set { status = value; }
		}

		[ReadOnly(true),
		 Description("IP address being connected to.")]
		public string IP {
			get { return ip; }
			set { ip = value; }
		}

		/// <summary>
		/// Until set, url and ip are null and status is the enum default.
		/// </summary>
		private Uri url;
		private DownloadStatus status;
		private string ip;
	}
}
