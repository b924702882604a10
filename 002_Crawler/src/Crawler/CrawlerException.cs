using System;

namespace Crawler
{
	/// <summary>
	/// Raised by the framework and its components for configuration, binding and runtime errors.
	/// </summary>
	[Serializable]
	public class CrawlerException : Exception
	{
		public CrawlerException(string message) : base(message) { }

		public CrawlerException(string message, Exception inner) : base(message, inner) { }
	}
}
