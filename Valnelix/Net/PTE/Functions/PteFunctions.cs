using System;

using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Functions
{
  /// <summary>
  /// Functions every script has: array(values...) and count(array).
  /// </summary>
  public static class PteFunctions
  {
    /// <summary>
    /// Runs built-in function name with the arguments at the cursor of expr; null when there
    /// is no such function.
    /// </summary>
    public static object Call(PteExpression expr, string name)
    {
      switch (name)
      {
        case "array":
          {
            PWArray arr = new PWArray();
            foreach (IPWValue v in expr.ParseArgs())
              arr.Add(v.IsValueType ? v.Clone() : v.Reference());
            return arr;
          }

        case "count":
          return ((PWArray)expr.Expect1Arg(name, typeof(PWArray))).Count;
      }
      return null;
    }
  }
}
