using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// The script object "math".
  /// </summary>
  public class PWMath : PWStatic
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWMath), "Math");

    public static new void Init()
    {
    }

    /// <summary>
    /// Reads the single number argument of a math member. Text that holds a number is accepted too.
    /// </summary>
    double Arg(PteExpression expr, string name)
    {
      return ((PWFloat)expr.Expect1Arg(_type.Name + "." + name, typeof(PWFloat))).Float;
    }

    public override object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        // pi takes no arguments, but may be written as pi() because Member skips an empty "()".
        case "pi":
          return Math.PI;
        case "abs":
          return Math.Abs(Arg(expr, name));
        case "floor":
          return Math.Floor(Arg(expr, name));
        case "ceil":
          return Math.Ceiling(Arg(expr, name));
        case "sqrt":
          return Math.Sqrt(Arg(expr, name));
        case "round":
          {
            // round(x[, decimals]), halves away from zero
            PWArray args = expr.ExpectArgs(_type.Name + "." + name, new Type[] { typeof(PWFloat), typeof(PWFloat) }, 1);
            // decimals is cut to a whole number. Math.Round throws for decimals outside 0 to 15.
            int decimals = args.Count > 1 ? ((PWFloat)args[1]).Int : 0;
            // e.g. round(2.5) gives 3 and round(-2.5) gives -3.
            return Math.Round(((PWFloat)args[0]).Float, decimals, MidpointRounding.AwayFromZero);
          }
        case "min":
        case "max":
          {
            PWArray args = expr.ExpectArgs(_type.Name + "." + name, typeof(PWFloat), typeof(PWFloat));
            double a = ((PWFloat)args[0]).Float;
            double b = ((PWFloat)args[1]).Float;
            return name == "min" ? Math.Min(a, b) : Math.Max(a, b);
          }
      }
      return base.Member(expr, name);
    }
  }
}
