using System;

namespace Valnelix.ExternalDevices.Protocols.MeterBus
{
    /// <summary>
    /// Represents an exception when a meter-bus frame cannot be built.
    /// </summary>
    public class InvalidFrameException : System.Exception
    {
        /// <summary>
        /// InvalidFrameException constructor
        /// </summary>
        /// <param name="message">String containing a description why this exception is thrown.</param>
        public InvalidFrameException(string message) : base(message)
        {

        }
    }
}
