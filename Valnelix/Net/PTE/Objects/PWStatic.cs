/*
 * Base for script objects that group members rather than hold a value. Parse maps a bare
 * identifier such as "math" or "request" to one of them. Comparing, cloning, referencing or
 * reading the value throws a PteException, and operators yield null.
 */
using System;

using Valnelix.Net.PTE.Parser;
using Valnelix.Net.Imaging;
using System.Web;

namespace Valnelix.Net.PTE.Objects
{
  public abstract class PWStatic : IPWValue
  {
    public PWValueInfo _info;
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWStatic), "Static");

    public static void Init()
    {
    }

    #region IPWValue Members

    public bool IsValueType { get { return true; } }

    public static PWStatic Parse(PteExpression expr, string name)
    {
      // A name followed by "(" is a call, so null is returned and the name is not taken as a
      // static object.
      if (expr.Script.CurrentChar == '(')
        return null;

      switch (name)
      {
        case "file":
          return new PWFile();

        case "http":
          return new PWHttp();

        case "math":
          return new PWMath();

        case "regex":
          return new PWRegEx();

        case "request":
          // "request" returns the parser's single request object, so its cached fields are shared
          // across uses; the others are created anew each time.
          return expr.Parser._request;

        case "system":
          return new PWSystem();
      }

      return null;
    }

    public PWValueInfo Info
    {
      get { return _info; }
    }

    public PWStatic()
    {
      _info = new PWValueInfo(GetType());
      // Info is built from the runtime type, so each subclass reports its own type name.
      _info.IsStatic = true;
    }

    #region IComparable Members

    public int CompareTo(object obj)
    {
      throw new PteException("Can not compare a static object '{0}'.", _info.TypeName);
    }

    #endregion

    public bool Equals(IPWValue val2)
    {
      throw new PteException("Can not compare a static object '{0}'.", _info.TypeName);
    }

    public IPWValue Clone()
    {
      throw new PteException("Can not clone a static object '{0}'.", _info.TypeName);
    }

    public IPWValue Reference()
    {
      throw new PteException("Can not reference a static object '{0}'.", _info.TypeName);
    }

    public object Value
    {
      get { throw new PteException("Static object '{0}' has no value.", _info.TypeName); }
    }

    public override string ToString()
    {
      return _info.TypeName;
    }

    public virtual string ToString(string format)
    {
      return _info.TypeName;
    }

    public IPWValue Base
    {
      get { return this; }
    }

    #endregion

    public object Operate(PteExpression exp, string oper, IPWValue obj2)
    {
      return null;
    }

    public virtual object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        case "classname":
          return _info.TypeName;

        default:
          // Subclasses that fall back to base.Member, such as the request object, reach this
          // lookup for names they don't handle.
          return this.Info.ObjectType.RunCustomMethod(expr, this, name);
      }
    }
  }
}
