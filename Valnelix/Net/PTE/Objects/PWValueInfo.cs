using System;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// What a script knows about a value: its type, the variable name it is held under and
  /// whether it may be assigned to.
  /// </summary>
  public class PWValueInfo
  {
    Type _type;

    public PWValueInfo(Type type)
    {
      _type = type;
    }

    public string Name { get; set; }
    public bool IsAssignable { get; set; }
    public bool IsStatic { get; set; }

    public PWObjectType ObjectType
    {
      get { return PWObjectType.Find(_type); }
    }

    /// <summary>
    /// The script name of the type, e.g. "String"; the .NET name when it is not registered.
    /// </summary>
    public string TypeName
    {
      get
      {
        PWObjectType t = ObjectType;
        return t != null ? t.Name : _type.Name;
      }
    }
  }
}
