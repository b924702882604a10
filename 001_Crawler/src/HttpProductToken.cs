using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Crawler {
/////////////////////////////////////////////////////////////////////////
////HttpProductTokenCollection
/////////////////////////////////////////////////////////////////////////
[Serializable]
internal class HttpProductTokenCollection:LinkedList<HttpProductToken> {
	/// <summary>
	/// Joins the tokens separated by spaces.
	/// </summary>
	/// <returns>The joined tokens.</returns>
	public string Concatenate() {
		// Each token is preceded by a space, and ToString(1, ...) drops the first one. For
		// example, tokens "A/1" and "B" give "A/1 B". An empty list gives null.
		if(Count>0) {
			StringBuilder text=new StringBuilder();
			foreach(HttpProductToken token in this) {
				text.Append(' ');
				text.Append(token.ToString());
			}
			return text.ToString(1,text.Length-1);
		}
		else return null;
	}

	/// <summary>
	/// Splits the given list into tokens
	/// </summary>
	/// <param name="tokenList">The list of tokens.</param>
	public void Split(string tokenList) {
		// A fully consumed input makes FromString return "", so the last token is still added. The
		// next call, on "", returns null and ends the loop. Any tail that does not start with a
		// token is dropped. If the first token does not parse, the collection stays empty.
		Clear();
		HttpProductToken productToken=new HttpProductToken();
		string tokenRemnants=productToken.FromString(tokenList);
		while(tokenRemnants!=null) {
			AddLast(productToken);
			productToken=new HttpProductToken();
			tokenRemnants=productToken.FromString(tokenRemnants);
		}
	}
}

/////////////////////////////////////////////////////////////////////////
/// HttpProductToken
/////////////////////////////////////////////////////////////////////////
//product-token = token ["/" product-version]
//product-version = token
internal class HttpProductToken {
/// <summary>
/// Anchored at the start, and trailing whitespace is consumed so the remainder begins at the next
/// token. For example, "Mozilla/5.0 (X11) Gecko/1" gives product Mozilla, version 5.0, comments X11
/// and remainder "Gecko/1".
/// </summary>
public static readonly Regex productTokenRegex=new Regex(
	string.Format(@"^(?<product>{0})(?:/(?<version>{0}))?\s*(?<comments>{1})?\s*",HttpRegex.HttpToken,HttpRegex.HttpComment),
	RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline
);
	private string productName;
	/// <summary>
	/// Gets or sets the product name .
	/// </summary>
	/// <value>Product name.</value>
	public string ProductName {
		get {
			return productName;
		}
		set {
			productName=value;
		}
	}

	private string productVersion;
	/// <summary>
	/// Gets or sets the product version.
	/// </summary>
	/// <value>Product version.</value>
	public string ProductVersion {
		get {
			return productVersion;
		}
		set {
			productVersion=value;
		}
	}

	private string comments;
	/// <summary>
	/// Gets or sets the comment.
	/// </summary>
	/// <value>The comment string.</value>
public string Comments {
		get {
			return comments;
		}
		set {
			comments=value;
		}
	}

	/// <summary>
	/// Gets the product in the "productName/productVersion" format.
	/// </summary>
	/// <value>The product.</value>
	public string Product {
		get {
			if(productVersion!=null)
				return string.Format("{0}/{1}",productName,productVersion);
			else
				return productName;
		}
	}

	/// <summary>
	/// Parses a product token.
	/// </summary>
	/// <param name="productToken">The product token string.</param>
	/// <returns>The remaining tokens or null when all characters are parsed.</returns>
	public string FromString(string productToken) {
		Match m=productTokenRegex.Match(productToken);
		if(m.Success) {
			productName=m.Groups["product"].Value;
			// A missing version is stored as null, so Product omits the slash.
			if(m.Groups["version"].Value!=string.Empty)
				productVersion=m.Groups["version"].Value;
			else productVersion=null;
			string match=m.Groups["comments"].Value;
			if(match!=string.Empty)
				comments=match.Substring(1,match.Length-2);
			else comments=null;
			return productToken.Substring(m.Length);
		}
		return null;
	}

	/// <summary>
	/// For example, "Gecko/1 (X11)", or just "Gecko" when there is no version and no comment.
	/// </summary>
	public override string ToString() {
		if(comments!=null)
			return string.Format("{0} ({1})",Product,comments);
		else return Product;
	}
}
}// namespace Crawler
