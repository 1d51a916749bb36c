using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// A value a script works with: numbers, strings, arrays, static objects and the wrappers of
  /// program objects.
  /// </summary>
  public interface IPWValue : IComparable
  {
    PWValueInfo Info { get; }

    /// <summary>
    /// Value types are copied on assignment, others are passed by reference.
    /// </summary>
    bool IsValueType { get; }

    /// <summary>
    /// The .NET value behind the script value.
    /// </summary>
    object Value { get; }

    /// <summary>
    /// The value itself; for a proxy (an array slot) the value it stands for.
    /// </summary>
    IPWValue Base { get; }

    IPWValue Clone();
    IPWValue Reference();
    string ToString(string format);

    /// <summary>
    /// Applies a binary operator ("+", "==", "&&", ...); null when the operator does not apply.
    /// </summary>
    object Operate(PteExpression exp, string oper, IPWValue obj2);

    /// <summary>
    /// Reads member name; a member that takes arguments reads them from exp.
    /// </summary>
    object Member(PteExpression expr, string name);

    bool Equals(IPWValue val2);
  }
}
