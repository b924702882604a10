using System.Reflection;

namespace Crawler
{
	/// <summary>
	/// The crawler's product name, as robots.txt files address it, and its version.
	/// </summary>
	static class ProductData
	{
		public static string GetName()
		{
			return "Crawler.NET";
		}

		public static string GetVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}
}
