using System;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// The whole of the stored objects.
    /// </summary>
    public class PWValnelix
    {
        /// <summary>Module types by code (type number or hardware code).</summary>
        public static Dictionary<string, PWType> ModuleTypes
        {
            get { return PWModule.TypeList; }
        }
    }
}
