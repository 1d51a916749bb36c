using System;
using System.Reflection;
using System.Text;

namespace Valnelix.IO
{
    /// <summary>
    /// Base of the result and data classes: their text lists their public properties.
    /// </summary>
    public class PWToStringObject
    {
        public override string ToString()
        {
            return TypeToString(this);
        }

        /// <summary>
        /// "TypeName: Prop1=value1 Prop2=value2" with the public properties of obj; values that are
        /// not numbers, text, enums or dates are given by their type name.
        /// </summary>
        public static string TypeToString(object obj)
        {
            if (obj == null) return "";
            StringBuilder sb = new StringBuilder(obj.GetType().Name).Append(':');
            foreach (PropertyInfo p in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0) continue;
                object val;
                try
                {
                    val = p.GetValue(obj, null);
                }
                catch (Exception)
                {
                    val = "?";
                }
                if (val != null && !(val is IConvertible) && !(val is Enum))
                    val = val.GetType().Name;
                sb.AppendFormat(" {0}={1}", p.Name, val);
            }
            return sb.ToString();
        }
    }
}
