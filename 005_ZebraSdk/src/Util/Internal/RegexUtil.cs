using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Zebra.Sdk.Util.Internal
{
	internal class RegexUtil
	{
		/// <summary>
		/// Return matches for regex pattern in string s. matches[0] = entire matching string, matches[n] = nth match specified in parenthesis in the regex pattern string.
		/// For example  RegexUtil.GetMatches("u(abc)(123)","uabc123") would return:
		/// {"uabc123","abc","123"}
		/// The first item in the array is the entire matching string, and each match after that is a specified match grouping in the regex pattern.
		/// </summary>
		/// <param name="regex">A string representing a regular expression. Each grouping captured in the parenthesis are match groups. </param>
		/// <param name="s">The string to match using the provided regex.</param>
		public static List<String> GetMatches(String regex, String s)
		{
			List<String> matches = new List<String>();
			Regex r = new Regex(regex);
			Match m = r.Match(s);
			
			if (m.Success)
			{
				for (int i = 0; i < m.Groups.Count; i++)
				{
					matches.Add(m.Groups[i].Value);
				}
			}	
			return matches;
		}
	}
}
