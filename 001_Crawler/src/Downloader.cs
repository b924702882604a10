/*
 * Downloads one url per Filter call. It takes the DownloadRequest from the nextpage input,
 * resolves the host through the bound DNS resolver, and sends the request with headers from the
 * header provider. The outcome is recorded as a DownloadStatus. A success is emitted both as an
 * HttpDocument and as statistics; a failure emits only statistics. Url and Status are kept under a
 * lock, and FillMetrics reads them from there.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;


namespace Crawler {
/////////////////////////////////////////////////////////////////////////
/// Downloader
///<summary>Downloads a web page.</summary>
///<remarks>
/// Request of downloads should be queued!!!! At this level ony one request can be processed.
/// Request with a downloader is time slided to prevent the collapsing of the hosts queues.
///</remarks>
/////////////////////////////////////////////////////////////////////////
[OutputProducer("statistics",typeof(DownloadStatistics))]
[OutputProducer("document",typeof(HttpDocument))]
[InputConsumer("nextpage",typeof(DownloadRequest))]
[DataConsumer("dnsresolver",typeof(IDnsResolver))]
[DataConsumer("httpheader",typeof(IHttpHeaderProvider))]
class Downloader: SynchronousComplexFilter {
	private IDnsResolver dnsResolver=null;

	private IHttpHeaderProvider httpHeaderProvider=null;

	[ProviderBindingProperty("dnsresolver")]
	public IDnsResolver DnsResolver {
		set {
			dnsResolver=value;
		}
	}

	[ProviderBindingProperty("httpheader")]
	public IHttpHeaderProvider HttpHeader {
		set {
			httpHeaderProvider=value;
		}
	}


	[InputProperty("nextpage")]
	public DownloadRequest requestParams=null;
	[OutputProperty("document")]
	public List<HttpDocument> downloadedDocument= new List<HttpDocument>();
	[OutputProperty("statistics")]
    public DownloadStatistics statistics;

	private object propertyLock=new object();
	private Uri url=null;
	private DownloadStatus status;

	protected HttpResponse Download(Uri url,HttpRequestHeaders headers,IPAddress[] ip) {
		using(HttpConnection httpConnection=new HttpConnection(url,ip)) {
			HttpRequest httpRequest=new HttpRequest(url);
			httpRequest.Headers=headers;
			return httpConnection.GetResponse(httpRequest);
		}
	}

	protected override void Filter() {
		Url=requestParams.Url;
		LogStatusMessage("Download started: {0}",requestParams.Url);
		DateTime startTime=DateTime.Now;
		HttpResponse response=null;
		try {
			// A SocketException from the resolver reaches the outer handler and becomes a
			// NameResolvingException status. The inner catch takes every exception from the
			// download itself.
			IPAddress[] ip=dnsResolver[requestParams.Url];
			try {
				response=Download(requestParams.Url,
					httpHeaderProvider.GetRequestHeaders(requestParams.Url,requestParams.Referer),
					ip
				);
				// Response headers are reported back to the header provider only when the status
				// is successful.
				Status=new DownloadStatus(response.StatusCode);
				if(Status.IsSuccessful) {
					httpHeaderProvider.ReportResponseHeaders(requestParams.Url,response.Headers);
					LogStatusMessage("Download finished: {0}",requestParams.Url);
				}
				else {
					LogStatusMessage("Download failed ({0}): {1}",Status.HttpStatusCode,requestParams.Url);
				}
			}
			catch (Exception e) {
				// Socket and IO failures get their own status types, and any other exception gets
				// a default status. If GetResponse threw, response stays null.
				if(e is System.Net.Sockets.SocketException) Status=new DownloadStatus(DownloadStatus.ExceptionType.SocketException);
				else if (e is System.IO.IOException) Status=new DownloadStatus(DownloadStatus.ExceptionType.IOException);
				else Status=new DownloadStatus();
				LogStatusMessage("Download failed (Exception): {0} \n{1}",requestParams.Url,e.Message);
			}
		}
		catch(SocketException) {
			LogStatusMessage("Host name cannot be resolved: {0}",requestParams.Url);
			Status=new DownloadStatus(DownloadStatus.ExceptionType.NameResolvingException);
		}
		// On success, statistics is the document itself. Otherwise the length is 0 when there is
		// no response or no ContentLength header.
		if(Status.IsSuccessful) {
			HttpDocument doc=new HttpDocument(requestParams.Url,new DownloadStatus(response.StatusCode),startTime,response.Headers,response.Body);
			downloadedDocument.Add(doc);
			statistics=doc;
		}
		else statistics=new DownloadStatistics(requestParams.Url,Status,response != null && response.Headers.ContentLength != null ? response.Headers.ContentLength.Length : 0,startTime);
	}

	/// <summary>
	/// Set at the start of each Filter and not cleared afterwards, so metrics show the last
	/// requested url.
	/// </summary>
	public Uri Url {
		get {
			lock (propertyLock) {
				return url;
			}
		}
		set {
			lock (propertyLock) {
				url=value;
			}
		}
	}

	public DownloadStatus Status {
		get { lock (propertyLock) { return status; } }
		set { lock (propertyLock) { status=value; } }
	}

	#region Metrics
	protected override Metrics CreateMetrics() {
		return new DownloaderMetrics();
	}

	protected override void FillMetrics(Metrics metrics) {
		base.FillMetrics(metrics);
		DownloaderMetrics m=(DownloaderMetrics)metrics;
		m.Url=Url;
		m.Status=Status;
		// IP is reset first, so a SocketException on the second lookup leaves it null.
		m.IP=null;
		if(m.Url!=null)
			try {
				m.IP=string.Join(", ",Array.ConvertAll<IPAddress,string>(dnsResolver[Url],delegate(IPAddress from) { return from.ToString(); }));
			}
			catch(SocketException) {}
	}
	#endregion
}
}// namespace Crawler
