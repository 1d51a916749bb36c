using System;

namespace Valnelix.IO.Utilities
{
    internal static class TypeExtensions
    {
        /// <summary>
        /// True when the class implements the interface (or is the type itself).
        /// </summary>
        public static bool ClassImplementsInterface(this Type pvClass, Type pvInterface)
        {
            if (pvClass == null || pvInterface == null)
                return false;
            return pvInterface.IsAssignableFrom(pvClass);
        }
    }
}
