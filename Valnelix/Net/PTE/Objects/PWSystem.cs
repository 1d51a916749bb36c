using System;
using System.Collections;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// The script object "system": the clock and the web server's settings.
  /// </summary>
  public class PWSystem : PWStatic
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWSystem), "System");
    static Hashtable _settings = new Hashtable();

    public static new void Init()
    {
    }

    /// <summary>
    /// Keeps the server settings (the httpd ini) that setting(name) reads.
    /// </summary>
    public static void InitOnce(Hashtable settings)
    {
      _settings = settings ?? new Hashtable();
    }

    public override object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        case "now":
          return DateTime.Now;
        case "today":
          return DateTime.Today;
        case "setting":
          // setting("server.port"); a missing one is Null
          return _settings[expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString().ToLower()];
      }
      return base.Member(expr, name);
    }
  }
}
