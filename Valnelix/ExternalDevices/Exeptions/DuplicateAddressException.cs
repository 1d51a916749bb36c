using System;

namespace Valnelix.ExternalDevices.Exeptions
{
    /// <summary>
    /// Represents an exception when setting an (bus)address which is already in use.
    /// </summary>
    public class DuplicateAddressException : System.SystemException
    {

        #region Constructors & Destructors
        /// <summary>
        /// DuplicateAddressException constructor
        /// </summary>
        /// <param name="message">String containing a description why this exception is thrown.</param>
        public DuplicateAddressException(string message) : base(message)
        {

        }
        #endregion
    }
}
