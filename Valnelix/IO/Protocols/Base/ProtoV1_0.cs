using System;
using System.Collections.Generic;

using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Protocols.Base {
    /// <summary>
    /// The base for protocol version 1.0: frames without network handles. It pairs the request
    /// and received implementations with the ack codes allowed as the stick's first answer.
    /// </summary>
    internal abstract class ProtoV1_0 {

        /// <summary>
        /// The ack codes the stick can give as its first answer to a request.
        /// </summary>
        protected IList<AckCode> FirstMCAcks { get; private set; }

        public ProtoV1_0() {
            FirstMCAcks = new List<AckCode>(4);
            FirstMCAcks.Add(AckCode.HN_EMBER_STACK_ERROR);
            FirstMCAcks.Add(AckCode.HN_OK);
            FirstMCAcks.Add(AckCode.HN_COMMAND_INVALID);
            FirstMCAcks.Add(AckCode.HN_COMMAND_NOT_ALLOWED);
        }

        internal static Type GetRequestImplementation() {
            return typeof(RequestProto.RequestProtoV1_0);
        }

        internal static Type GetReceivedImplementation() {
            return typeof(ReceivedProto.ReceivedProtoV1_0);
        }
    }
}
