/*
 * Reads robots.txt-style text into deny rules for this crawler. The parser is a chain of recursive
 * descent methods. Each takes a start position and, on success, writes the end position through a
 * ref argument. A record is one user-agent field followed by one or more disallow fields. Records
 * whose agent is "*" or this product's name add their paths to a set that allows by default.
 * Parsing stops quietly at the first text that does not form a record, so the records before it
 * still count.
 */
using System;
using System.Collections.Generic;


namespace Crawler
{
	class HostExclusionRules
	{
		UrlFilterRules rules = new UrlFilterRules(true);

		/// <summary>
		/// The disallow rules of the records for all agents or for us.
		/// </summary>
		public UrlFilterRules Rules
		{
			get
			{
				return rules;
			}
		}

		bool SkipComment(string data, int p0, ref int p2)
		{
			int p1 = 0;
			// A comment is '#' up to the end of its line, line break included.
			return PrologParserServices.StartsWith("#", data, p0, ref p1) &&
				PrologParserServices.SkipLine(data, p1, ref p2);
		}

		bool GetField(string fieldName, ref string fieldData,
			string data, int p0, ref int p7)
		{
			int p1 = 0;
			int p2 = 0;
			int p3 = 0;
			int p4 = 0;
			int p5 = 0;

			// Blank lines and comment lines before a field are skipped by recursing past them. The
			// value is one token without whitespace, and it must be followed by a comment or a
			// line break. An empty value, or a last line with no line break, does not match.
			return
				PrologParserServices.SkipLinefeed(data, p0, ref p1) &&
				GetField(fieldName, ref fieldData, data, p1, ref p7)
				||
				SkipComment(data, p0, ref p1) &&
				GetField(fieldName, ref fieldData, data, p1, ref p7)
				||
				PrologParserServices.StartsWith(fieldName, data, p0, ref p1) &&
				PrologParserServices.StartsWith(@":", data, p1, ref p2) &&
				PrologParserServices.SkipOptionalSpaces(data, p2, ref p3) &&
				PrologParserServices.GetToken(ref fieldData, data, p3, ref p4) &&
				PrologParserServices.SkipOptionalSpaces(data, p4, ref p5) &&
				(
					SkipComment(data, p5, ref p7) ||
					PrologParserServices.SkipLinefeed(data, p5, ref p7));
		}

		bool GetUserAgentField(ref string userAgent, string data,
			int p0, ref int p1)
		{
			return GetField(@"user-agent", ref userAgent, data, p0, ref p1);
		}

		bool GetDisallowField(List<string> rules, string data,
			int p0, ref int p1)
		{
			string rule = null;

			if (GetField(@"disallow", ref rule, data, p0, ref p1))
			{
				rules.Add(rule);
				return true;
			}

			return false;
		}

		bool GetDisallowFields(List<string> rules, string data,
			int p0, ref int p2)
		{
			int p1 = 0;

			// Example: "Disallow: /a\nDisallow: /b\n" adds "/a" then "/b", and p2 ends after the
			// second line break.
			if (GetDisallowField(rules, data, p0, ref p1))
			{
				if (!GetDisallowFields(rules, data, p1, ref p2))
				{
					p2 = p1;
				}

				return true;
			}

			return false;
		}

		bool GetExclusionRule(ref string userAgent, List<string> rules,
			string data, int p0, ref int p2)
		{
			int p1 = 0;
			return GetUserAgentField(ref userAgent, data, p0, ref p1)
				&& GetDisallowFields(rules, data, p1, ref p2);
		}

		bool GetExclusionRules(string data, int p0, ref int p2)
		{
			int p1 = 0;
			string userAgent = null;
			List<string> rules = new List<string>();

			if (GetExclusionRule(ref userAgent, rules, data, p0, ref p1))
			{
				// Rules are added before recursing, so earlier records are added first.
				AddExclusionRule(userAgent, rules);

				if (!GetExclusionRules(data, p1, ref p2))
				{
					p2 = p1;
				}

				return true;
			}

			return false;
		}

		void AddExclusionRule(string userAgent, List<string> rules)
		{
			if (userAgent == @"*" || userAgent == ProductData.GetName())
			{
				foreach (string rule in rules)
				{
					// Each path becomes a deny rule matched by case-insensitive prefix at the
					// RobotsTxt position.
					this.rules.Add(new SimpleUrlFilterRule(false, rule, FilterRulePosition.RobotsTxt));
				}
			}
		}

		public void BuildExclusionTree(string data)
		{
			int pN = 0;
			// The end position is not used.
			GetExclusionRules(data, 0, ref pN);
		}
	}
}
