using System;
using System.Collections.Generic;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// The script name of a value class. Scripts add methods to a type by defining functions
  /// named "type.method".
  /// </summary>
  public class PWObjectType
  {
    /// <summary>
    /// Returned by Member for a name the type does not know.
    /// </summary>
    public class UnknownMember
    {
    }

    static Dictionary<Type, PWObjectType> _types = new Dictionary<Type, PWObjectType>();
    static Dictionary<string, PWObjectType> _names = new Dictionary<string, PWObjectType>(StringComparer.OrdinalIgnoreCase);

    Type _type;

    public string Name { get; private set; }

    PWObjectType(Type type, string name)
    {
      _type = type;
      Name = name;
    }

    public static PWObjectType RegisterType(Type type, string name)
    {
      lock (_types)
      {
        PWObjectType t;
        if (!_types.TryGetValue(type, out t))
        {
          t = new PWObjectType(type, name);
          _types[type] = t;
          _names[name] = t;
        }
        return t;
      }
    }

    /// <summary>
    /// The type registered under name (any case), or null.
    /// </summary>
    public static PWObjectType GetType(string name)
    {
      lock (_types)
      {
        PWObjectType t;
        return _names.TryGetValue(name, out t) ? t : null;
      }
    }

    /// <summary>
    /// The registered type of a class or of its nearest registered base class.
    /// </summary>
    internal static PWObjectType Find(Type type)
    {
      lock (_types)
      {
        for (Type t = type; t != null; t = t.BaseType)
        {
          PWObjectType ot;
          if (_types.TryGetValue(t, out ot))
            return ot;
        }
        return null;
      }
    }

    /// <summary>
    /// Types stay registered for the life of the program; a script keeps nothing here.
    /// </summary>
    public static void Clear()
    {
    }

    /// <summary>
    /// Calls the script function "type.name" with self as "this"; null when there is none.
    /// </summary>
    public object RunCustomMethod(PteExpression expr, IPWValue self, string name)
    {
      string fname = (Name + "." + name).ToLower();
      if (expr.Parser.CheckFunction(fname, -1) == null)
        return null;
      List<IPWValue> args = expr.ParseArgs();
      PWFunction func = expr.Parser.CheckFunction(fname, args.Count);
      if (func == null)
        throw new PteException(expr.Script, "There is no known function '{0}()' with {1} arguments.", fname, args.Count);
      return func.Execute(expr, self, args);
    }
  }
}
