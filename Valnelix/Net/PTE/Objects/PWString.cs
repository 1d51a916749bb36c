using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  public class PWString : PWObject
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWString), "String");

    public static new void Init()
    {
    }

    /// <summary>
    /// null is kept as empty text, so members and operators never see a null string.
    /// </summary>
    public PWString(string value) : base(value ?? "")
    {
    }

    public override string ToString(string format)
    {
      return (string)_value;
    }

    /// <summary>
    /// "+" joins the text of any value; comparisons are ordinal.
    /// </summary>
    public override object Operate(PteExpression exp, string oper, IPWValue obj2)
    {
      string s = (string)_value;
      // The other side is used as text whatever its type, so 'a' + 1 gives "a1" and '1' == 1 is
      // true.
      string s2 = obj2 == null ? "" : obj2.ToString();
      switch (oper)
      {
        case "+":
          return s + s2;
        case "==":
          return s == s2;
        case "!=":
          return s != s2;
        case "<":
          return string.CompareOrdinal(s, s2) < 0;
        case ">":
          return string.CompareOrdinal(s, s2) > 0;
        case "<=":
          return string.CompareOrdinal(s, s2) <= 0;
        case ">=":
          return string.CompareOrdinal(s, s2) >= 0;
      }
      return null;
    }

    public override object Member(PteExpression expr, string name)
    {
      string s = (string)_value;
      switch (name)
      {
        case "length":
          return s.Length;
        case "tolower":
          // ToLower and ToUpper follow the current culture.
          return s.ToLower();
        case "toupper":
          return s.ToUpper();
        case "trim":
          return s.Trim();
        case "indexof":
          // -1 when the text is not found.
          return s.IndexOf(expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString(), StringComparison.Ordinal);
        case "substring":
          {
            // substring(start[, length]); a part past the end is cut off
            PWArray args = expr.ExpectArgs(_type.Name + "." + name, new Type[] { typeof(PWFloat), typeof(PWFloat) }, 1);
            // start and length are clamped into the text. substring(10) on "abc" gives "", and a
            // negative start counts as 0.
            int start = Math.Min(Math.Max(((PWFloat)args[0]).Int, 0), s.Length);
            int len = args.Count > 1 ? Math.Min(Math.Max(((PWFloat)args[1]).Int, 0), s.Length - start) : s.Length - start;
            return s.Substring(start, len);
          }
        case "replace":
          {
            PWArray args = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString));
            // An empty search text makes String.Replace throw.
            return s.Replace(args[0].ToString(), args[1].ToString());
          }
        case "split":
          // Adjacent separators give empty parts: "a,,b".split(",") gives three items.
          return new PWArray(s.Split(new string[] { expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString() }, StringSplitOptions.None));
      }
      return base.Member(expr, name);
    }
  }
}
