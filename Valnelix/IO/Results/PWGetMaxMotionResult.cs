using System;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Response on a Valnelix.IO.Commands.Received.Receive.IMaxMotionReply
    /// </summary>
    public class PWGetMaxMotionResult : PWCommandResult
    {
        /// <summary>
        /// The mac-Id of the node which sent the max-motion value
        /// </summary>
        public UInt64 MacId { get; private set; }

        /// <summary>
        /// The retrieved max-motion value
        /// </summary>
        public UInt16 MaxValue { get; private set; }

        /// <summary>
        /// Both values are fixed at construction; the properties have only private setters.
        /// </summary>
        internal PWGetMaxMotionResult(UInt64 pvMacId, UInt16 pvMaxValue)
        {
            this.MacId = pvMacId;
            this.MaxValue = pvMaxValue;
        }
    }
}
