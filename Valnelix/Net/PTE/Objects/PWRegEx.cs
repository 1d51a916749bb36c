/*
 * Exposes regular expressions to scripts. Both members take a pattern and a target string, always
 * match case-insensitively, and let ^ and $ match at line ends.
 */
using System;
using System.Text.RegularExpressions;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  public class PWRegEx : PWStatic
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWRegEx), "RegEx");

    public static new void Init()
    {
    }

    public override object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        case "match":
          {
            // Only the first match is used, with group 0 as the whole match. For example, pattern
            // "(\d+)-(\d+)" on "a 10-20" gives ["10-20", "10", "20"].
            PWArray expected = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString));
            string pat = expected[0].ToString();
            string target = expected[1].ToString();
            Regex re = new Regex(pat, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            PWArray ret = new PWArray();

            foreach (Group grp in re.Match(target).Groups)
              ret.Add(new PWString(grp.Value));

            return ret;
          }

        case "matches":
          {
            PWArray expected = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString));
            Regex re = new Regex(expected[0].ToString(), RegexOptions.Multiline | RegexOptions.IgnoreCase);
            PWArray ret = new PWArray();

            // Each match becomes one inner array laid out like the result of match.
            foreach (Match match in re.Matches(expected[1].ToString()))
            {
              PWArray matchleaf = new PWArray(match.Groups.Count);
              foreach (Group grp in match.Groups)
              {
                matchleaf.Add(new PWString(grp.Value));
              }
              ret.Add(matchleaf);
            }

            return ret;
          }
      }

      // Any other member name gives null without reaching the base lookup.
      return null;
    }
  }
}
