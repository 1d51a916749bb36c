using System;
using System.Collections.Generic;

using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Protocols.Base {
    /// <summary>
    /// The base for protocol version 2.0. It pairs the request and received implementations with
    /// the ack codes allowed as the first byte of a reply.
    /// </summary>
    internal abstract class ProtoV2_0 {

        /// <summary>
        /// Contains al the responses that the MasterController can give on the first byte after sending a first message
        /// </summary>
        /// <returns>List which contains all the first message Ack codes</returns>
        protected IList<AckCode> FirstMCAcks { get; private set; }

        /// <summary>
        /// Basic constructor for V2.0 version of the postcode. This constructor creates the list
        /// of first response bytes that are possible.
		/// *IMPORTANT* the constructor *MUST* only initialize and *NEVER* do something else!! See the
		/// switch statement on the creation of the sendable command. As soon as you have to make a
		/// livel change to the object's member, please create a static version in the PWConfigurationCodes
		/// class.
        /// </summary>
        public ProtoV2_0() {
            // A reply whose first byte is not one of these four codes does not count as a
            // first-message ack.
            FirstMCAcks = new List<AckCode>(4);
            FirstMCAcks.Add(AckCode.HN_EMBER_STACK_ERROR);
            FirstMCAcks.Add(AckCode.HN_OK);
            FirstMCAcks.Add(AckCode.HN_COMMAND_INVALID);
            FirstMCAcks.Add(AckCode.HN_COMMAND_NOT_ALLOWED);
        }        

        /// <summary>
        /// returns the type of the implementation used for requests
        /// </summary>
        /// <returns>type of the request implementation for this protocol version</returns>
        internal static Type GetRequestImplementation() {
            // This returns the type itself and not an instance, so the caller decides when to
            // create the object.
            return typeof(RequestProto.RequestProtoV2_0);
        }

        /// <summary>
        /// returns the type of the implementation used for responses
        /// </summary>
        /// <returns>type of the response implementation for this protocol version</returns>
        internal static Type GetReceivedImplementation() {
            return typeof(ReceivedProto.ReceivedProtoV2_0);
        }

    }
}
