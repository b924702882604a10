/*
 * Turns a fetched robots.txt into a single ParsedUrlFilterRules for its URL, keeping Allow and
 * Disallow lines only while the latest User-agent line names "*" or Crawler.NET.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Crawler
{
    [OutputProducer(typeof(ParsedUrlFilterRules))]
    [InputConsumer(typeof(HttpDocument))]
    class RobotsTxtParser : SimpleFilter<HttpDocument, ParsedUrlFilterRules>
    {
        /// <summary>
        /// Both patterns drop a trailing # comment, since the lazy capture stops before it.
        /// </summary>
        private readonly Regex UserAgentRegex = new Regex("^User-agent:\\s*(?<agent>.*?)(\\s*#.*)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private readonly Regex RuleRegex = new Regex("^(?<sign>Disallow|Allow):\\s*(?<path>.*?)(\\s*#.*)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        protected override IList<ParsedUrlFilterRules> Filter(HttpDocument data)
        {
            string robotsBody = data.Content;
            // Splitting on \n leaves \r on CRLF lines, which the Trim below removes before
            // matching.
            string[] lines = robotsBody.Split('\n');

            bool matchedUs = false;
            ParsedUrlFilterRules rules = new ParsedUrlFilterRules(true, data.Url);

            foreach (string line in lines)
            {
                string trim = line.Trim();

                Match userAgentMatch = UserAgentRegex.Match(trim);
                if (userAgentMatch.Success)
                {
                    string agent = userAgentMatch.Groups["agent"].Value;
                    // Each User-agent line overwrites the flag, so after "User-agent: Crawler.NET"
                    // followed by "User-agent: Other" the rules that come next are ignored.
                    matchedUs = agent == "*" || agent.Equals("Crawler.NET", StringComparison.OrdinalIgnoreCase);
                }

                Match ruleMatch = RuleRegex.Match(trim);
                // An empty path restricts nothing.
                if (ruleMatch.Success && matchedUs && ruleMatch.Groups["path"].Value.Length > 0)
                {
                    string ruleSign = ruleMatch.Groups["sign"].Value;

                    bool allow = ruleSign.Equals("Allow", StringComparison.OrdinalIgnoreCase);
                    string path = UrlTools.DecodeExceptPer(ruleMatch.Groups["path"].Value);

                    // Rules keep file order and are tagged with the RobotsTxt position.
                    rules.Add(new SimpleUrlFilterRule(allow, path, FilterRulePosition.RobotsTxt));
                }
            }

            List<ParsedUrlFilterRules> ruleList = new List<ParsedUrlFilterRules>();
            // A file with no applicable rules yields an empty rule set, which still releases the host.
            ruleList.Add(rules);

            return ruleList;
        }
    }
}
