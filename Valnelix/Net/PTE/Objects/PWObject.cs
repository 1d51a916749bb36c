/*
 * Converts between .NET values and script values, and gives those values shared equality, ordering
 * and member lookup. Box turns a .NET object into the matching script value, and Unbox reads the
 * .NET value back through Base. Equals and CompareTo unbox both sides before comparing. Operate
 * handles only equality operators. Member answers "classname" itself and passes other names to the
 * type's custom methods.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// Base of the script values that hold a .NET value.
  /// </summary>
  public abstract class PWObject : IPWValue, IEquatable<IPWValue>
  {
    protected object _value;
    PWValueInfo _info;

    /// <summary>
    /// Calls PWObjectType.RegisterType once for the class, under the name "Object".
    /// </summary>
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWObject), "Object");

    public static void Init()
    {
    }

    public PWObject()
    {
    }

    public PWObject(object value)
    {
      _value = value;
    }

    public PWValueInfo Info
    {
      get
      {
        // Info is built on first use from the runtime type, so a subclass gets info for its own
        // type.
        if (_info == null)
          _info = new PWValueInfo(GetType());
        return _info;
      }
    }

    public virtual bool IsValueType { get { return true; } }

    public virtual object Value
    {
      get { return _value; }
    }

    public IPWValue Base
    {
      get { return this; }
    }

    /// <summary>
    /// A copy without the variable name of the original.
    /// </summary>
    public virtual IPWValue Clone()
    {
      PWObject copy = (PWObject)MemberwiseClone();
      // Clearing _info makes the copy build its own info on next access instead of sharing the
      // original's.
      copy._info = null;
      return copy;
    }

    public virtual IPWValue Reference()
    {
      return this;
    }

    public override string ToString()
    {
      return _value == null ? "" : _value.ToString();
    }

    public virtual string ToString(string format)
    {
      IFormattable f = _value as IFormattable;
      return f != null ? f.ToString(format, null) : ToString();
    }

    public virtual object Operate(PteExpression exp, string oper, IPWValue obj2)
    {
      switch (oper)
      {
        case "==":
          return Equals(obj2);
        case "!=":
          return !Equals(obj2);
      }
      // Operators other than == and != give null here, so subclasses must override to support
      // them.
      return null;
    }

    public virtual object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        case "classname":
          return Info.TypeName;

        default:
          return Info.ObjectType.RunCustomMethod(expr, this, name);
      }
    }

    public virtual int CompareTo(object obj)
    {
      IPWValue v = obj as IPWValue;
      IComparable a = Value as IComparable;
      object b = v != null ? Unbox(v) : obj;
      // When either side is null or the types differ, the two texts are compared in ordinal order,
      // so a value whose text is "10" sorts before one whose text is "9".
      if (a == null || b == null || a.GetType() != b.GetType())
        return string.Compare(ToString(), Convert.ToString(b), StringComparison.Ordinal);
      return a.CompareTo(b);
    }

    public virtual bool Equals(IPWValue val2)
    {
      // Two separate wrappers are equal when their unboxed .NET values are equal under
      // object.Equals.
      return val2 != null && object.Equals(Unbox(this), Unbox(val2));
    }

    /// <summary>
    /// The script value for a .NET value: numbers become Float, collections Array, other
    /// objects Custom; script values are returned as they are.
    /// </summary>
    public static IPWValue Box(object obj)
    {
      if (obj == null)
        return new PWNull();
      if (obj is IPWValue)
        return (IPWValue)obj;
      if (obj is string)
        return new PWString((string)obj);
      if (obj is bool)
        return new PWBool((bool)obj);
      if (obj is DateTime)
        return new PWDateTime((DateTime)obj);
      if (obj is Enum || obj is Uri || obj is char)
        return new PWString(obj.ToString());
      IConvertible c = obj as IConvertible;
      // The TypeCode range SByte through Decimal covers the built-in numeric types; each becomes a
      // double, so large longs or decimals can lose precision.
      if (c != null && c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal)
        return new PWFloat(Convert.ToDouble(obj));
      // The order of these checks matters: strings and dictionaries are also IEnumerable, so they
      // must be matched before the general enumerable case.
      if (obj is IDictionary)
        return new PWArray((IDictionary)obj);
      if (obj is NameValueCollection)
        return new PWArray((NameValueCollection)obj);
      if (obj is IEnumerable)
      {
        PWArray arr = new PWArray();
        foreach (object o in (IEnumerable)obj)
          arr.Add(o);
        return arr;
      }
      return new PWCustom(obj);
    }

    /// <summary>
    /// The .NET value of a script value (null for Null and Undefined).
    /// </summary>
    public static object Unbox(IPWValue val)
    {
      if (val == null)
        return null;
      val = val.Base;
      // Static values are returned as the wrapper itself rather than as their Value.
      if (val is PWStatic)
        return val;
      return val.Value;
    }
  }
}
