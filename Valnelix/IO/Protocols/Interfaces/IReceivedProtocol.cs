using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.Protocols.Interfaces
{
    /// <summary>
    /// One frame received from the device: code, data, checksum and, once matched to a sent
    /// command, the reply object that parses it.
    /// </summary>
    public interface IReceivedProtocol
    {
        Type CommandInterface { get; }
        string Command { get; set; }
        string Data { get; set; }
        string Crc { get; }
        bool ChecksumOk { get; }
        PWNetworkInterface NetworkInterface { get; }
        ushort? NetworkHandle { get; set; }
        ulong ReceivedMac { get; set; }
        ISendableCommand SentCommand { get; set; }
        IReceivableCommand ReceivedCommand { get; set; }

        void FillSentAndReceived(Type pvReceivedCommand, ISendableCommand owner);
    }
}
