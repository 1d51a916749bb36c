/*
 * Result of a set-relay command with two flags: the open state reported in the reply and the open
 * state that was requested, which callers can compare.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Results
{
    public class PWSetRelayResult : PWCommandResult
    {
        #region ICircleSetRelayResult Members

        public Boolean RelayOpenReplied { get; private set; }
        
        public Boolean RelayOpenRequested { get; private set; }

        #endregion

        internal PWSetRelayResult(Boolean pvRelayOpenReplied, Boolean pvRelayOpenRequested)
        {
            this.RelayOpenReplied = pvRelayOpenReplied;
            this.RelayOpenRequested = pvRelayOpenRequested;
        }
    }
}
