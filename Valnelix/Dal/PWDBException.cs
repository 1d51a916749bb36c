using System;
using Valnelix.Util;

namespace Valnelix.Dal
{
    /// <summary>
    /// A database error: a statement the engine refused, or a database that is not open.
    /// </summary>
    public class PWDBException : PWException
    {
        public PWDBException(string message)
            : base(message)
        {
        }

        public PWDBException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
