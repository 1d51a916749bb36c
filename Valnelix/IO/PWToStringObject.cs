using System;
using System.Reflection;
using System.Text;

namespace Valnelix.IO
{
    /// <summary>
    /// Base for objects that show their public properties in ToString, for logs and traces.
    /// </summary>
    public class PWToStringObject
    {
        /// <summary>
        /// Lists the public instance properties of the object as "Type{Name=Value, ...}".
        /// </summary>
        public static string TypeToString(object pvObject)
        {
            if (pvObject == null)
                return "null";
            StringBuilder sb = new StringBuilder(pvObject.GetType().Name);
            sb.Append("{");
            bool first = true;
            foreach (PropertyInfo pi in pvObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (pi.GetIndexParameters().Length > 0)
                    continue;
                object value;
                try
                {
                    value = pi.GetValue(pvObject, null);
                }
                catch (Exception)
                {
                    continue;
                }
                // Nested objects are named only, so a reference back to the owner cannot loop.
                if (value != null && !(value is string) && !value.GetType().IsPrimitive && !value.GetType().IsEnum && !(value is DateTime))
                    value = value.GetType().Name;
                if (!first) sb.Append(", ");
                sb.Append(pi.Name).Append("=").Append(value);
                first = false;
            }
            sb.Append("}");
            return sb.ToString();
        }

        public override string ToString()
        {
            return TypeToString(this);
        }
    }
}
