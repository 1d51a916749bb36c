/*
 * Holds the state of one loop over a script array: a copy of its values and keys, the position,
 * saved parser positions and loop-local variables.
 */
using System;
using System.Collections.Generic;

using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser
{
  class PteLoop
  {
    PWArray _list;
    IPWValue[] _values;
    Object[] _keys;
    int _index;
    int _stackpointer;
    int _sourcepointer;
    PWArray _variables = new PWArray(4);
    internal string _valuename;

    public PteLoop(PWArray list, string valuename)
    {
      _list = list;
      _values = new IPWValue[list.Count];
      _keys = new Object[list.Count];
      // Copying here means adding or removing array items during the loop doesn't change which
      // items are visited.
      list.Values.CopyTo(_values, 0);
      list.Keys.CopyTo(_keys, 0);
      // -1 means before the first item, so CurrentValue is null until Next is read.
      _index = -1;
      _valuename = valuename;
    }

    public void Set(string name, object obj)
    {
      // Setting null removes the variable instead of storing it.
      if (obj == null)
      {
        Unset(name);
        return;
      }
      IPWValue val = PWObject.Box(obj);
      val.Info.Name = name;
      _variables[name] = val;
    }

    public void Unset(string name)
    {
      _variables.Remove(name);
    }

    public IPWValue Get(string name)
    {
      IPWValue ret = _variables[name];
      if (ret != null)
        ret.Info.IsAssignable = true;
      return ret;
    }

    public int StackPointer
    {
      get { return _stackpointer; }
      set { _stackpointer = value; }
    }

    public int SourcePointer
    {
      get { return _sourcepointer; }
      set { _sourcepointer = value; }
    }

    public bool EOF
    {
      get { return _index >= this._values.Length; }
    }

    public IPWValue CurrentValue
    {
      get { return (!EOF && _index >= 0) ? _values[_index] : null; }
    }

    public Object CurrentKey
    {
      get { return (!EOF && _index >= 0) ? _keys[_index] : null; }
    }

    public Object Index
    {
      get { return _index; }
    }

    public IPWValue Next
    {
      // Reading advances the position and returns the new item. With two items, Next gives item 0,
      // then item 1, then null with EOF true. An empty list is EOF from the start.
      get
      {
        if (!EOF)
          _index++;
        return CurrentValue;
      }
    }
  }
}
