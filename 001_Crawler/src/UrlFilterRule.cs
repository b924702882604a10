/*
 * Base of the url filter rules. Each subclass implements Match on a Uri, while Allow, the rule
 * text and the Position are set only by the constructor. It is serializable because rules live in
 * host settings that are stored with BinaryFormatter.
 */
using System;
using System.Text.RegularExpressions;

namespace Crawler {
//------------------------------------------------------------------------
// UrlFilterRule
/// <summary>Rules to say that an url is followable</summary>
//------------------------------------------------------------------------
[Serializable]
internal abstract class UrlFilterRule {
	public abstract bool Match(Uri url);

	protected bool allow;
	protected string rule;
	protected FilterRulePosition position;

	public bool Allow { get { return allow; } }
	public string Rule { get { return rule; } }
	public FilterRulePosition Position { get { return position; } }

	protected UrlFilterRule(bool allow,string rule,FilterRulePosition position) {
		this.allow=allow;
		this.rule=rule;
		this.position=position;
	}
}
}// namespace Crawler
