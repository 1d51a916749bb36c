using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// The script array: values in the order they were added, each under a key (any case).
  /// Values added without a key get the next free number as key.
  /// </summary>
  public class PWArray : PWObject, IEnumerable<PWArrayElement>
  {
    /// <summary>
    /// A copy of the keys: enumerates as strings, or as script strings through the interface.
    /// </summary>
    public class KeyCollection : IEnumerable<IPWValue>
    {
      List<string> _keys;

      internal KeyCollection(List<string> keys)
      {
        // Keeps the list it is given. Keys always passes a fresh copy, so later changes to the
        // array do not show here.
        _keys = keys;
      }

      public int Count { get { return _keys.Count; } }

      public IEnumerator<string> GetEnumerator()
      {
        return _keys.GetEnumerator();
      }

      IEnumerator<IPWValue> IEnumerable<IPWValue>.GetEnumerator()
      {
        foreach (string k in _keys)
          yield return new PWString(k);
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        // The non-generic enumerator yields plain strings, not script strings.
        return _keys.GetEnumerator();
      }

      /// <summary>
      /// Writes from index onward, so the array needs room for Count more items.
      /// </summary>
      public void CopyTo(object[] array, int index)
      {
        foreach (string k in _keys)
          array[index++] = k;
      }
    }

    List<PWArrayElement> _list;
    Dictionary<string, PWArrayElement> _index;
    /// <summary>
    /// The next candidate key for Add. It only grows until Clear resets it, and removing elements
    /// never lowers it.
    /// </summary>
    int _next;

    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWArray), "Array");

    public static new void Init()
    {
    }

    public PWArray() : this(0)
    {
    }

    public PWArray(int capacity)
    {
      _list = new List<PWArrayElement>(capacity);
      // Keys ignore case, so "A" and "a" are one element.
      _index = new Dictionary<string, PWArrayElement>(capacity, StringComparer.OrdinalIgnoreCase);
    }

    public PWArray(string[] list) : this(list.Length)
    {
      foreach (string s in list)
        Add(s);
    }

    public PWArray(double[] list) : this(list.Length)
    {
      foreach (double d in list)
        Add(d);
    }

    public PWArray(IList<string> list) : this(list == null ? 0 : list.Count)
    {
      if (list != null)
        foreach (string s in list)
          Add(s);
    }

    public PWArray(IDictionary dict) : this(dict.Count)
    {
      // Keys that are equal after ToString, or that differ only in case, collapse into one
      // element. The last value wins, at the first key's position.
      foreach (DictionaryEntry e in dict)
        Set(e.Key.ToString(), e.Value);
    }

    public PWArray(Hashtable table) : this((IDictionary)table)
    {
    }

    public PWArray(Dictionary<string, double> dict) : this(dict.Count)
    {
      foreach (KeyValuePair<string, double> e in dict)
        Set(e.Key, e.Value);
    }

    public PWArray(NameValueCollection nvc) : this(nvc.Count)
    {
      foreach (string key in nvc.AllKeys)
        Set(key ?? "", nvc[key]);
    }

    public override bool IsValueType { get { return false; } }

    /// <summary>
    /// An array is its own value.
    /// </summary>
    public override object Value
    {
      get { return this; }
    }

    public int Count
    {
      get { return _list.Count; }
    }

    /// <summary>
    /// The value under key, or null.
    /// </summary>
    public IPWValue this[string key]
    {
      get { return Get(key); }
      set { Set(key, value); }
    }

    /// <summary>
    /// The value at position index, or null; setting past the end adds.
    /// </summary>
    public IPWValue this[int index]
    {
      // Positions shift after removals, so index is not the same as the numeric key.
      get { return index >= 0 && index < _list.Count ? _list[index].Value : null; }
      set
      {
        if (index >= 0 && index < _list.Count)
          _list[index].Value = Box(value);
        else
          Add(value);
      }
    }

    public PWArrayElement GetElement(string key)
    {
      PWArrayElement e;
      return key != null && _index.TryGetValue(key, out e) ? e : null;
    }

    public PWArrayElement GetElement(int index)
    {
      return index >= 0 && index < _list.Count ? _list[index] : null;
    }

    public IPWValue Get(string key)
    {
      PWArrayElement e = GetElement(key);
      return e != null ? e.Value : null;
    }

    public void Add(object obj)
    {
      // Numbers already used as keys are skipped. For example, after Set("0", x), Add uses "1".
      while (_index.ContainsKey(_next.ToString()))
        _next++;
      Set(_next.ToString(), obj);
    }

    public void Add(string key, object obj)
    {
      Set(key, obj);
    }

    /// <summary>
    /// Stores obj under key, in place when the key exists; null is stored as Null.
    /// </summary>
    public void Set(string key, object obj)
    {
      IPWValue val = Box(obj);
      PWArrayElement e;
      // key must not be null, because the dictionary throws on a null key.
      if (_index.TryGetValue(key, out e))
      {
        e.Value = val;
        return;
      }
      e = new PWArrayElement(key, val);
      _list.Add(e);
      _index[key] = e;
    }

    public bool ContainsKey(string key)
    {
      return key != null && _index.ContainsKey(key);
    }

    public bool Remove(string key)
    {
      PWArrayElement e = GetElement(key);
      if (e == null)
        return false;
      _index.Remove(key);
      _list.Remove(e);
      return true;
    }

    public void RemoveAt(int index)
    {
      RemoveRange(index, 1);
    }

    public void RemoveRange(int index, int count)
    {
      // index and count must lie within the list. The keys are removed first, while the loop can
      // still read them.
      for (int i = index; i < index + count; i++)
        _index.Remove(_list[i].Key);
      _list.RemoveRange(index, count);
    }

    public void Clear()
    {
      _list.Clear();
      _index.Clear();
      _next = 0;
    }

    public KeyCollection Keys
    {
      get { return new KeyCollection(_list.ConvertAll(e => e.Key)); }
    }

    public List<IPWValue> Values
    {
      get { return _list.ConvertAll(e => e.Value); }
    }

    /// <summary>
    /// Puts every element into dict under its key.
    /// </summary>
    public void ConvertToDictionary(IDictionary dict)
    {
      foreach (PWArrayElement e in _list)
        dict[e.Key] = e.Value;
    }

    public IEnumerator<PWArrayElement> GetEnumerator()
    {
      // Enumerates a copy, so the array may be changed during a foreach.
      return new List<PWArrayElement>(_list).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// A copy of the array with copies of its values.
    /// </summary>
    public override IPWValue Clone()
    {
      PWArray copy = new PWArray(_list.Count);
      foreach (PWArrayElement e in _list)
        copy.Set(e.Key, e.Value.IsValueType ? e.Value.Clone() : e.Value.Reference());
      return copy;
    }

    public override string ToString()
    {
      return string.Format("Array({0})", _list.Count);
    }

    public override bool Equals(IPWValue val2)
    {
      // Equal only to this same instance, as seen through Base.
      return val2 != null && ReferenceEquals(this, val2.Base);
    }

    public override object Member(PteExpression expr, string name)
    {
      // Built-in members come first, so an element keyed "count" or "keys" cannot be read as
      // $a.count or $a.keys.
      switch (name)
      {
        case "count":
          return Count;
        case "keys":
          // Returns a new array of the key strings under the keys 0, 1, 2 and so on.
          return new PWArray(_list.ConvertAll(e => e.Key));
        case "values":
          {
            PWArray values = new PWArray(_list.Count);
            foreach (PWArrayElement e in _list)
              values.Add(e.Value);
            return values;
          }
        case "containskey":
          return ContainsKey(expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString());
      }
      // An element can be read as a member: $a.name is $a["name"].
      IPWValue val = Get(name);
      if (val != null)
        return val;
      return base.Member(expr, name);
    }
  }
}
