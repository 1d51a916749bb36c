using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V10
{
    /// <summary>
    /// Clock, version 1.0: the module's mac, hour, minute, second and day of the week (2 each).
    /// </summary>
    internal class PWGetClockReplyV1_0 : IGetClockReply
    {
        public PWClockInfoResult Result { get; protected set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return Utilities.ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IGetClockReply)); }
        }

        public virtual PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        public PWGetClockReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        public virtual void ParseData()
        {
            // The zeros give Parse the types: the mac, then four bytes for hour, minute, second
            // and day of the week.
            object[] d = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, new object[] { (UInt64)0, (byte)0, (byte)0, (byte)0, (byte)0 });
            // The time bytes go in reverse of their wire order, d[3], d[2], d[1], then the day;
            // keep this in step with the PWClockInfo constructor.
            Result = new PWClockInfoResult((UInt64)d[0], new PWClockInfo((byte)d[3], (byte)d[2], (byte)d[1], (byte)d[4]));
            // Result is set first, since the mac is read back from it.
            ReceivedProtocol.ReceivedMac = Result.MacId;
        }
    }
}
