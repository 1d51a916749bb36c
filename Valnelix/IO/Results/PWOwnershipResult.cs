using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Result of an ownership query; it carries the key that was used and the public network info,
    /// all set once by the internal constructor.
    /// </summary>
    public class PWOwnershipResult : PWCommandResult
    {
        /// <summary>
        /// gets the public network info
        /// </summary>
        public PWPublicNetworkInfo PublicNetworkInfo { get; private set; }

        /// <summary>
        /// gets the used pwOwnershipKey
        /// </summary>
        public PWOwnershipKey UsedKey { get; private set; }

        /// <summary>
        /// Indicated the result of the ownership query based on old settings 
        /// </summary>
        public bool Allowed { get; private set; }

        /// <summary>
        /// The three values are stored as given, without checks, so a null key or null network info
        /// passes through unchanged.
        /// </summary>
        internal PWOwnershipResult(PWOwnershipKey pvKey, bool pvAllowed, PWPublicNetworkInfo pvPublicNetworkInfo)
        {
            PublicNetworkInfo = pvPublicNetworkInfo;
            UsedKey = pvKey;
            Allowed = pvAllowed;
        }
    }
}
