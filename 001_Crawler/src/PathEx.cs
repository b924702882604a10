using System;
using System.IO;

namespace Crawler
{
	static class PathEx
	{
		/// <summary>
		/// The path of file relative to the directory dir.
		/// </summary>
		public static string RelativePath(string dir, string file)
		{
			Uri from = new Uri(Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
			Uri to = new Uri(Path.GetFullPath(file));
			return Uri.UnescapeDataString(from.MakeRelativeUri(to).ToString()).Replace('/', Path.DirectorySeparatorChar);
		}
	}
}
