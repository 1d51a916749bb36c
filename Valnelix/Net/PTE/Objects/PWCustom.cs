using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// A program object handed to scripts; subclasses give its members.
  /// </summary>
  public class PWCustom : PWObject
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWCustom), "Custom");

    public static new void Init()
    {
    }

    public PWCustom()
    {
    }

    public PWCustom(object value) : base(value)
    {
    }

    public override bool IsValueType { get { return false; } }

    /// <summary>
    /// UnknownMember when neither the type nor a script method knows name.
    /// </summary>
    public override object Member(PteExpression expr, string name)
    {
      object ret = base.Member(expr, name);
      return ret ?? new PWObjectType.UnknownMember();
    }
  }
}
