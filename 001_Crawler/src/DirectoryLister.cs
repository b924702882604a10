using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

namespace Crawler {
////////////////////////////////////////////////////////////////////////
// DirectoryLister
/// <summary>
/// The lister searches the files matching a pattern in the specified directory and its
/// subdirectories and writes them as urls into a file.
/// </summary>
////////////////////////////////////////////////////////////////////////
internal class DirectoryLister {
	public static void ListAsUrls(string dir, string pattern, string urlPrefix, string toFile) {
		// GetFiles returns files only, from every subdirectory.
		FileInfo[] files=new DirectoryInfo(dir).GetFiles("*.*", SearchOption.AllDirectories);
		Regex r=new Regex(pattern);
		// The target file is overwritten, not appended to, and written as UTF-8.
		using (TextWriter writer=new StreamWriter(toFile, false, Encoding.UTF8)) {
			foreach (FileInfo file in files)
				if((file.Attributes&FileAttributes.Directory)==0 && r.IsMatch(file.Name))
					writer.WriteLine(urlPrefix+PathEx.RelativePath(dir, file.FullName).Replace('\\','/'));
		}
	}
}
}// namespace Crawler
