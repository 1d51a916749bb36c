using System;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Protocols.Base.ReceivedProto
{
    /// <summary>
    /// Protocol V2.0: every frame from the stick carries a four-digit network handle after its
    /// code, and the checksum covers code, handle and data.
    /// </summary>
    internal class ReceivedProtoV2_0 : ReceivedProtoV1_0, IReceivedProtocol
    {
        public ReceivedProtoV2_0(PWNetworkInterface pvNetworkInterface, Type pvCommandInterface, ushort pvNetworkHandle, string pvData, string pvCrc)
            : base(pvNetworkInterface, pvCommandInterface, pvData, pvCrc)
        {
            this.NetworkHandle = pvNetworkHandle;
        }

        public new bool ChecksumOk
        {
            get { return this.Crc == CRC16.GetCRC16(this.Command + PWHexEncoding.UInt16ToHexString(this.NetworkHandle.Value) + this.Data); }
        }
    }
}
