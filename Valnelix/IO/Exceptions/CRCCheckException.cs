/*
 * Exception for failed CRC checks. The one-string constructor prefixes "CRC check failed: " to the
 * data, while the inner-exception constructor uses its text as given. The protected constructor
 * supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Valnelix.IO.Exceptions
{
    [Serializable]
    public class CRCCheckException : Exception
    {
        internal CRCCheckException(String pvData)
            : base(String.Concat("CRC check failed: ",pvData))
        {

        }

        internal CRCCheckException()
            :base()
        {

        }
        internal CRCCheckException(String pvData, Exception InnerException)
            :base(pvData, InnerException)
        {

        }
        protected CRCCheckException(SerializationInfo pvSerializationInfo, StreamingContext pvStreamingContext)
            : base(pvSerializationInfo, pvStreamingContext)
        {
        }

    
    }
}
