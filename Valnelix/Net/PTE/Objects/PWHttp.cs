using System;

using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  /// <summary>
  /// The script object "http": requests to other servers and URL coding.
  /// </summary>
  public class PWHttp : PWStatic
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWHttp), "Http");

    public static new void Init()
    {
    }

    public override object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        case "get":
          // The page text, or empty text when the server can't be reached
          return Http.GetRequest(expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString()) ?? "";

        case "post":
          {
            PWArray args = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString), typeof(PWString));
            return Http.PostRequest(args[0].ToString(), args[1].ToString(), args[2].ToString());
          }

        case "urlencode":
          return Http.UrlEncode(expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString());

        case "urldecode":
          return Http.UrlDecode(expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString());
      }
      return base.Member(expr, name);
    }
  }
}
