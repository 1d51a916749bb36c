using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Commands.V50
{
    /// <summary>
    /// Switch the stick to protocol 2.x: no data; the ack completes it.
    /// </summary>
    internal class PWSetHandlesOnRequestV1_0 : PWBaseSendableCommand, ISetHandlesOnRequest
    {
        protected override string Command
        {
            get { return "0009"; }
        }

        public override PWRequestPriority DefaultPriority
        {
            get { return PWRequestPriority.High; }
        }

        public override string BuildData()
        {
            return String.Empty;
        }

    }
}
