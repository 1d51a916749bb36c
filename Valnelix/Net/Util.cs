using System;
using System.IO;
using System.Collections;

namespace Valnelix.Net
{
  public class Util
  {
    /// <summary>
    /// Read a Win 3.1 style INI file
    /// </summary>
    /// <param name="inifile">Filename of the INI file to be read</param>
    /// <returns>A hashtable containing all INI values</returns>
    public static Hashtable ReadIni(string inifile)
    {
      Hashtable ini = new Hashtable();
      string[] lines = File.ReadAllLines(inifile);
      string section = "";

      foreach (string line in lines)
      {
        string l = line.Trim();
        if (l.Length == 0)
          continue;
        switch (l[0])
        {
          case ';':
            continue;

          case '[': // Section
            // "[Main]" becomes the key prefix "main.", so key "Port" in that section is stored as
            // "main.port".
            section = l.Substring(1).Split(']')[0].ToLower() + ".";
            continue;

          default: // key=value
            // Splits only on the first '=', so "a=b=c" yields the value "b=c".
            string[] arg = l.Split(new char[] { '=' }, 2);
            string key = section + arg[0].Trim().ToLower();
            string val = arg.Length > 1 ? arg[1].Trim() : "";

            int intval;
            // Values that parse as integers are stored as int, and all others as trimmed strings.
            if (int.TryParse(val, out intval))
              ini[key] = intval;
            else
              ini[key] = val;
            break;
        }
      }

      return ini;
    }
  }
}
