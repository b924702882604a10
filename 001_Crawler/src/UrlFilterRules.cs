namespace Crawler
{
	using System;	
	using System.Collections.Generic;
	using System.Text.RegularExpressions;


	//*************************************************************************

	/// <summary>
	/// Rule to filter an url by applying a simple startswith(string).
	/// </summary>
	[Serializable]
	internal class SimpleUrlFilterRule : UrlFilterRule
	{
		/// <summary>
		/// Constructs a url filter rule that ends in the list.
		/// </summary>
		/// <param name="allow">Whether the page should be allowed or denied.
		/// </param>
		/// <param name="rule">The rule (starts with).</param>
		public SimpleUrlFilterRule(bool allow, string rule) :
			base(allow, rule, FilterRulePosition.Last)
		{
		}

		/// <summary>
		/// Constructs a url filter rule that ends in the list.
		/// </summary>
		/// <param name="allow">Whether the page should be allowed or denied.
		/// </param>
		/// <param name="rule">The rule (starts with).</param>
		/// <param name="position">The rule's position.</param>
		public SimpleUrlFilterRule(bool allow, string rule,
			FilterRulePosition position) :
			base(allow, rule, position)
		{
		}

		/// <summary>
		/// Checks the url pathquery so they start with the rule's pathquery.
		/// </summary>
		/// <param name="url">The url to check.</param>
		/// <returns>Whether the page pathquery matches the rule.</returns>
		public override bool Match(Uri url)
		{
			// Prefix test on path and query only; the host is not looked at. Case is ignored, so
			// "/private" matches "/Private/x?y=1" and also "/privateer".
			return url.PathAndQuery.StartsWith(rule,
				StringComparison.OrdinalIgnoreCase);
		}
	}

	//*************************************************************************

	/// <summary>
	/// Rule to filter an url using regular expressions.
	/// </summary>
	[Serializable]
	internal class RegexUrlFilterRule : UrlFilterRule
	{
		/// <summary>
		/// Constructs a url filter rule that ends in the list.
		/// </summary>
		/// <param name="allow">Whether the page should be allowed or denied.
		/// </param>
		/// <param name="rule">The rule (regular expression).</param>
		public RegexUrlFilterRule(bool allow, string rule) :
			base(allow, rule, FilterRulePosition.Last)
		{
		}

		/// <summary>
		/// Constructs a url filter rule that ends in the list.
		/// </summary>
		/// <param name="allow">Whether the page should be allowed or denied.
		/// </param>
		/// <param name="rule">The rule (regular expression).</param>
		/// <param name="position">The rule's position.</param>
		public RegexUrlFilterRule(bool allow, string rule,
			FilterRulePosition position) : base(allow, rule, position)
		{
		}

		/// <summary>
		/// Checks the url pathquery using a regex.
		/// </summary>
		/// <param name="url">The url to check.</param>
		///	<returns>Whether the page pathquery matches the rule.</returns>
		public override bool Match(Uri url)
		{
			// Not anchored and case-sensitive, so the pattern can match anywhere in the path and
			// query.
			return Regex.Match(url.PathAndQuery, rule).Success;
		}
	}

	//*************************************************************************

	/// <summary>
	/// A class that holds a set of rules with the capacity to match them.
	/// </summary>
	[Serializable]
	internal class UrlFilterRules
	{
		private bool allowByDefault = false;
		private List<UrlFilterRule> rules;

		/// <summary>
		/// Whether rules of each position are placed after the existing
		/// rules of the same position.
		/// </summary>
		private static readonly bool[] after =
			new bool[] { false, true, true, false, true };

		/// <summary>
		/// Gets or sets the default action of matching test when no rules
		/// match.
		/// </summary>
		public bool AllowByDefault
		{
			get
			{
				lock (this)
				{
					return allowByDefault;
				}
			}

			set
			{
				lock (this)
				{
					allowByDefault = value;
				}
			}
		}

		/// <summary>
		/// Constructor of UrlFilterRules.
		/// </summary>
		/// <param name="allowByDefault">What behaviour will have with no
		/// matching rules.</param>
		public UrlFilterRules(bool allowByDefault)
		{
			this.allowByDefault = allowByDefault;
			rules = new List<UrlFilterRule>();
		}

		/// <summary>
		/// Insert a rule in the set.
		/// </summary>
		/// <param name="rule">A new rule.</param>
		public void Add(UrlFilterRule rule)
		{
			// Keeps the list sorted by position. A rule whose position is flagged in after goes
			// behind the existing rules of its position; otherwise it goes in front of them.
			int index;
			FilterRulePosition target;

			lock (this)
			{
				// Example: if after[2] is true, target is 3, so the rule is inserted before the
				// first rule of position 3 or higher, which is after every rule of position 2.
				target = rule.Position +
					(after[(int)(rule.Position)] ? 1 : 0);

				for (index = 0; index < rules.Count; index++)
				{
					if (rules[index].Position >= target)
					{
						break;
					}
				}

				rules.Insert(index, rule);
			}
		}

		/// <summary>
		/// Joins two UrlFilterRules preserving insertion order.
		/// </summary>
		/// <param name="newRules">A UrlFilterRules object to append to this
		/// instance.</param>
		public void AddRange(UrlFilterRules newRules)
		{
			List<UrlFilterRule> joinedRules = new List<UrlFilterRule>();
			// Boxed enumerators, so that aside and through advance the ones they stand for; each
			// stays on the first rule not yet joined, which is null at the end of its list.
			IEnumerator<UrlFilterRule> current;
			IEnumerator<UrlFilterRule> newCurrent;
			IEnumerator<UrlFilterRule> asideCurrent;
			IEnumerator<UrlFilterRule> throughCurrent;
			FilterRulePosition position;

			lock (this)
			{
				current = rules.GetEnumerator();
				current.MoveNext();
				newCurrent = newRules.rules.GetEnumerator();
				newCurrent.MoveNext();

				for (position = FilterRulePosition.First;
					 (int)position < after.Length;
					 position++)
				{
					if (after[(int)position])
					{
						asideCurrent = current;
						throughCurrent = newCurrent;
					}
					else
					{
						asideCurrent = newCurrent;
						throughCurrent = current;
					}

					while (asideCurrent.Current != null &&
						asideCurrent.Current.Position == position)
					{
						joinedRules.Add(asideCurrent.Current);
						asideCurrent.MoveNext();
					}
												
					while (throughCurrent.Current != null &&
							throughCurrent.Current.Position == position)
					{
						joinedRules.Add(throughCurrent.Current);
						throughCurrent.MoveNext();
					}
				}

				rules = joinedRules;
			}
		}


		/// <summary>
		/// Gets the number of rules on this instance.
		/// </summary>
		public int Count
		{
			get
			{
				return rules.Count;
			}
		}

		/// <summary>
		/// Performs rule matching. Returns the selected action (allow or deny)
		/// or a default behaviour when no rules matched.
		/// </summary>
		public bool Match(Uri url)
		{
			lock (this)
			{
				// List order decides precedence: the first rule that matches wins, even if a later
				// rule would give the opposite answer.
				foreach (UrlFilterRule rule in rules)
				{
					if (rule.Match(url))
					{
						return rule.Allow;
					}
				}

				// Reached when the list is empty or no rule matches.
				return allowByDefault;
			}
		}
	}

	//*************************************************************************
	/// <summary>
	/// A class that holds a set of rules with the capacity to match them.
	/// </summary>
	[Serializable]
	internal class ParsedUrlFilterRules : UrlFilterRules
	{
		/// <summary>
		/// UrlAssorter uses this to look up the owning host and to tell whether the rules came from
		/// robots.txt.
		/// </summary>
		private Uri source;

		/// <summary>
		/// Gets a Uri that identifies the source of the filter rules.
		/// </summary>
		public Uri Source
		{
			get
			{
				return source;
			}
		}

		/// <summary>
		/// Constructor of UrlRules.
		/// </summary>
		/// <param name="allowByDefault">What behaviour will have with no
		/// matching rules.</param>
		/// <param name="source">A Uri identifying the source of the rules.
		/// </param>
		public ParsedUrlFilterRules(bool allowByDefault, Uri source) :
			base(allowByDefault)
		{
			this.source = source;
		}
	}
}
