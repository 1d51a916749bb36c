/*
 * Holds a code, a title and an image name, either read from a row with Code, Title and Image
 * columns or passed in directly. Init must run before TableName returns the stored name.
 */
using System.Collections;
using Valnelix.Util;

namespace Valnelix.Dal
{
  public class PWType : PWItem
  {
    private static string _tablename;
    #region init static
    public string ImageName;
    public static void Init()
    {
      _tablename = PWDataObject.GetTableName(typeof(PWType));
    }

    public static string TableName
    {
      get {return _tablename;}
    }

    public PWType(Hashtable row)
      : base(row["Code"].ToString(), row["Title"].ToString())
    {
      ImageName = row["Image"].ToString();
    }
    public PWType(string code, string title, string image)
      : base(code, title)
    {
      ImageName = image;
    }
    #endregion
  }
}
