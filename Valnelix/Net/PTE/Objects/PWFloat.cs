using System;
using System.Globalization;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// Every script number is a double.
  /// </summary>
  public class PWFloat : PWObject
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWFloat), "Float");

    public static new void Init()
    {
    }

    public PWFloat(double value) : base(value)
    {
    }

    /// <summary>
    /// The number of another value: Float, Bool (1/0) or a String holding a number.
    /// </summary>
    public PWFloat(IPWValue value) : base(ToDouble(value))
    {
    }

    /// <summary>
    /// Only the Base is tested, so a wrapped value converts like what it holds.
    /// </summary>
    static double ToDouble(IPWValue value)
    {
      value = value.Base;
      if (value is PWFloat)
        return ((PWFloat)value).Float;
      if (value is PWBool)
        return ((PWBool)value).Bool ? 1 : 0;
      double d;
      // The invariant culture means "1.5" parses in every locale and "1,5" never does. An exponent
      // such as "2e3" is accepted.
      if (value is PWString && double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        return d;
      throw new PteException("'{0}' is not a number.", value.ToString());
    }

    public double Float
    {
      get { return (double)_value; }
    }

    public int Int
    {
      // Cuts toward zero: 2.9 gives 2 and -2.9 gives -2.
      get { return (int)Float; }
    }

    public override string ToString()
    {
      return Float.ToString(CultureInfo.InvariantCulture);
    }

    public override object Operate(PteExpression exp, string oper, IPWValue obj2)
    {
      // A number plus a text is text.
      if (oper == "+" && obj2 is PWString)
        return ToString() + obj2.ToString();
      if (!(obj2 is PWFloat))
        return base.Operate(exp, oper, obj2);
      double a = Float;
      double b = ((PWFloat)obj2).Float;
      switch (oper)
      {
        case "+":
          return a + b;
        case "-":
          return a - b;
        case "*":
          return a * b;
        case "/":
          // Dividing by zero gives infinity or NaN, not an error.
          return a / b;
        case "%":
          return a % b;
        case "==":
          return a == b;
        case "!=":
          return a != b;
        case "<":
          return a < b;
        case ">":
          return a > b;
        case "<=":
          return a <= b;
        case ">=":
          return a >= b;
      }
      // null makes Apply report that the operator can't be used on these types.
      return null;
    }
  }
}
