using System;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// One slot of a PWArray: its key and value.
  /// </summary>
  public class PWArrayElement : IComparable
  {
    public PWArrayElement(string key, IPWValue value)
    {
      Key = key;
      Value = value;
    }

    public string Key { get; private set; }
    public IPWValue Value { get; set; }

    /// <summary>
    /// Elements order by their values.
    /// </summary>
    public int CompareTo(object obj)
    {
      PWArrayElement e = obj as PWArrayElement;
      if (e == null)
        return -1;
      return Value.CompareTo(e.Value);
    }
  }
}
