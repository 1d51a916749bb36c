/*
 * Overrides the 1.0 clock reply parsing for the 1.1 data layout: a UInt64 MAC, five bytes and a
 * UInt16. It builds the clock result and sets the protocol's ReceivedMac from it.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
    internal class PWGetClockReplyV1_1 : PWGetClockReplyV1_0
    {
        public PWGetClockReplyV1_1(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        #region IReceivableCommand Members

        public override void ParseData()
        {
            // The slot types fix the layout: MAC, five bytes, then a 16-bit value read from slot
            // 6.
            object[] PreParsed = new Object[] { (UInt64)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (UInt16)0 };
            PreParsed = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, PreParsed);

            // The first three bytes go into PWClockInfo in reverse order (slots 3, 2, 1), followed
            // by slot 4.
            this.Result = new Results.PWClockInfoResult((UInt64)PreParsed[0],
                new PWClockInfo((byte)PreParsed[3], (byte)PreParsed[2], (byte)PreParsed[1], (byte)PreParsed[4])
                , (UInt16)PreParsed[6]);
            // ReceivedMac is taken from the parsed result's MacId.
            this.ReceivedProtocol.ReceivedMac = this.Result.MacId;
        }
        
        /// <summary>
        /// Reports 1.1, which sets this subclass apart from its 1.0 base.
        /// </summary>
        public override PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 1); }
        }

        #endregion
    }
}
