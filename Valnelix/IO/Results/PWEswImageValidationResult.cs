using System;
using Valnelix.IO.Commands.V10;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Response on PWEswImageValidationRequest
    /// </summary>
    public class PWEswImageValidationResult : PWCommandResult
    {
        /// <summary>
        /// The time the ESW validation is finished
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// The mac-Id of the module which sends this command
        /// </summary>
        public UInt64 MacId { get; private set; }

        /// <summary>
        /// Both values are fixed at construction; the properties have only private setters.
        /// </summary>
        internal PWEswImageValidationResult(DateTime pvTimestamp, UInt64 pvMacId)
        {
            this.Timestamp = pvTimestamp;
            this.MacId = pvMacId;
        }

    }
}
