/*
 * Wraps one slot of a script array as a script value. Reading, comparing, printing and copying all
 * go through to whatever value the slot holds at that moment, while assignment with "=" writes
 * back into the slot itself. The slot is read afresh on each call, so a later assignment is seen
 * by every wrapper of that slot.
 */
using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  internal class PWValue {}

  public class PWElement : IPWValue, IEquatable<IPWValue>
  {
    public PWValueInfo _info;
    PWArrayElement _element;

    public static void Init()
    {
    }

    public bool IsValueType { get { return true; } }

    public PWValueInfo Info
    {
      get { return _element.Value.Info; }
    }

    public PWElement(PWArrayElement elmt)
    {
      _element = elmt;
    }

    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWElement), "Element");

    #region IComparable Members

    public int CompareTo(object y)
    {
      // Any operand that is not an element, null included, orders before this one with -1; two
      // elements are ordered by their array slots.
      PWElement obj = y as PWElement;
      if (obj == null)
        return -1;
      return _element.CompareTo(obj.Element);
    }

    #endregion

    public bool Equals(IPWValue val2)
    {
      IPWValue val1 = _element.Value;
      // Unwrapping the other side lets two elements holding equal values compare equal, not only
      // two wrappers of the same slot.
      if (val2 is PWElement)
        val2 = ((PWElement)val2).Element.Value;
      return val1.Equals(val2);
    }

    #region IPWValue Members

    public object Value
    {
      get { return _element.Value; }
    }

    #endregion
    public override int GetHashCode()
    {
      return _element.Value.GetHashCode();
    }

    public override string ToString()
    {
      return _element.Value.ToString();
    }

    public virtual string ToString(string format)
    {
      return _element.Value.ToString(format);
    }

    public IPWValue Clone()
    {
      // A slot that holds its own wrapper would make the copy recurse without end, so it is
      // refused here and in Reference.
      if (_element.Value == this)
        throw new PteException("Array element is cyclic!");
      return _element.Value.Clone();
    }

    public IPWValue Reference()
    {
      if (_element.Value == this)
        throw new PteException("Array element is cyclic!");
      return _element.Value;
    }

    public IPWValue Base
    {
      get { return _element.Value; }
    }

    public PWArrayElement Element
    {
      get { return _element; }
    }

    public object Operate(PteExpression exp, string oper, IPWValue obj2)
    {
      switch (oper)
      {
        case "=":
          // Assignment replaces the slot's value and hands back the new value; every other
          // operator is applied to the value held.
          _element.Value = obj2;
          return obj2;

        default:
          return _element.Value.Operate(exp, oper, obj2);
      }
    }

    public object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        case "classname":
          return this.Info.TypeName;

        default:
          return this.Info.ObjectType.RunCustomMethod(expr, this, name);
      }
    }
  }
}
