using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  public class PWBool : PWObject
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWBool), "Bool");

    public static new void Init()
    {
    }

    public PWBool(bool value) : base(value)
    {
    }

    public bool Bool
    {
      get { return (bool)_value; }
    }

    public override string ToString()
    {
      return Bool ? "true" : "false";
    }

    /// <summary>
    /// Only two Bools are combined here; other types and operators go to the base. Both sides are
    /// already evaluated before this call, so "&amp;&amp;" and "||" never short-circuit.
    /// </summary>
    public override object Operate(PteExpression exp, string oper, IPWValue obj2)
    {
      if (!(obj2 is PWBool))
        return base.Operate(exp, oper, obj2);
      switch (oper)
      {
        case "&&":
          return Bool && ((PWBool)obj2).Bool;
        case "||":
          return Bool || ((PWBool)obj2).Bool;
      }
      return base.Operate(exp, oper, obj2);
    }
  }
}
