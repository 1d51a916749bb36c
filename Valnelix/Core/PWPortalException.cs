/*
 * Pairs a numeric error code with a message translated by PWTranslate.T before reaching
 * PWException.
 */
using Valnelix.Util;
using Valnelix.IO.Utilities;

namespace Valnelix.Core
{
    public class PWPortalException : PWException
    {
        public int ErrorCode;

        public PWPortalException(int err, string message)
            : base(PWTranslate.T(message))
        {
            ErrorCode = err;
        }
    }
}
