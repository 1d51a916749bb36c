using System;
using System.Runtime.Serialization;

namespace Valnelix.IO.Exceptions
{
    /// <summary>
    /// Power values were asked of a meter whose calibration is not known yet.
    /// </summary>
    [Serializable]
    public class PWCalibrationNullException : Exception
    {
        internal PWCalibrationNullException()
            : base("Calibration unknown")
        {
        }

        protected PWCalibrationNullException(SerializationInfo pvSerializationInfo, StreamingContext pvStreamingContext)
            : base(pvSerializationInfo, pvStreamingContext)
        {
        }
    }
}
