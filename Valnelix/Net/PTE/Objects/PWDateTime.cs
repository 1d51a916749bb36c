using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  public class PWDateTime : PWObject
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWDateTime), "DateTime");

    public static new void Init()
    {
    }

    public PWDateTime(DateTime value) : base(value)
    {
    }

    public DateTime DateTime
    {
      get { return (DateTime)_value; }
    }

    public override string ToString()
    {
      return DateTime.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// Dates compare; one date minus another gives seconds.
    /// </summary>
    public override object Operate(PteExpression exp, string oper, IPWValue obj2)
    {
      if (!(obj2 is PWDateTime))
        return base.Operate(exp, oper, obj2);
      DateTime b = ((PWDateTime)obj2).DateTime;
      switch (oper)
      {
        // The result is in seconds, fractions included. It is negative when this date is the
        // earlier one; e.g. 10:00:30 minus 10:00:00 gives 30.
        case "-":
          return DateTime.Subtract(b).TotalSeconds;
        case "<":
          return DateTime < b;
        case ">":
          return DateTime > b;
        case "<=":
          return DateTime <= b;
        case ">=":
          return DateTime >= b;
      }
      return base.Operate(exp, oper, obj2);
    }

    public override object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        case "year":
          return DateTime.Year;
        case "month":
          return DateTime.Month;
        case "day":
          return DateTime.Day;
        case "hour":
          return DateTime.Hour;
        case "minute":
          return DateTime.Minute;
        case "second":
          return DateTime.Second;
        // Sunday is 0 and Saturday 6, as in System.DayOfWeek.
        case "dayofweek":
          return (int)DateTime.DayOfWeek;
        // The same day at midnight, still a date.
        case "date":
          return DateTime.Date;
        // The amount may be fractional or negative; adddays(0.5) adds twelve hours. ExpectArgs
        // converts text that holds a number.
        case "adddays":
          return DateTime.AddDays(((PWFloat)expr.Expect1Arg(_type.Name + "." + name, typeof(PWFloat))).Float);
        case "addseconds":
          return DateTime.AddSeconds(((PWFloat)expr.Expect1Arg(_type.Name + "." + name, typeof(PWFloat))).Float);
      }
      return base.Member(expr, name);
    }
  }
}
