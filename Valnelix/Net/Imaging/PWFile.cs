using System;
using System.IO;

using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.Imaging
{
  /// <summary>
  /// The script object "file": text files, named relative to the script's folder.
  /// </summary>
  public class PWFile : PWStatic
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWFile), "File");

    public static new void Init()
    {
    }

    string FileArg(PteExpression expr, string name)
    {
      string file = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString();
      // A relative name resolves against the script's folder. A rooted name is used as it is.
      return System.IO.Path.Combine(expr.Parser.Path, file);
    }

    public override object Member(PteExpression expr, string name)
    {
      switch (name)
      {
        case "exists":
          // Returns false for a missing file and also for a directory of that name.
          return File.Exists(FileArg(expr, name));

        case "read":
          {
            string file = FileArg(expr, name);
            if (!File.Exists(file))
              throw new PteException(expr.Script, "File '{0}' not found", file);
            // ReadAllText detects the encoding from a byte order mark and otherwise reads UTF-8.
            return File.ReadAllText(file);
          }

        case "write":
          {
            PWArray args = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString));
            // Creates or overwrites the file as UTF-8 without a byte order mark. A missing folder
            // throws.
            File.WriteAllText(System.IO.Path.Combine(expr.Parser.Path, args[0].ToString()), args[1].ToString());
            return true;
          }

        case "delete":
          {
            string file = FileArg(expr, name);
            // A missing file gives false rather than an error, unlike read.
            if (!File.Exists(file))
              return false;
            File.Delete(file);
            return true;
          }
      }
      // Any other name falls back to the base members.
      return base.Member(expr, name);
    }
  }
}
