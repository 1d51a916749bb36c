using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// No value (a program object that isn't there, a missing field); prints as nothing.
  /// </summary>
  public class PWNull : PWObject
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWNull), "Null");

    public static new void Init()
    {
    }

    public PWNull()
    {
    }

    public override object Operate(PteExpression exp, string oper, IPWValue obj2)
    {
      bool empty = obj2 == null || obj2 is PWNull || obj2 is PWUndefined;
      switch (oper)
      {
        case "==":
          return empty;
        case "!=":
          return !empty;
        case "||":
          return obj2;
      }
      return null;
    }
  }
}
