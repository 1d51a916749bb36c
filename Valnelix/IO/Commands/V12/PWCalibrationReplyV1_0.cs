using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V12
{
    /// <summary>
    /// Calibration: the module's mac, then gain A, gain B, total offset and noise offset as IEEE 754 floats (8 each).
    /// </summary>
    internal class PWCalibrationReplyV1_0 : PWBaseReceivableCommand, ICalibrationReply
    {
        public PWCalibrationReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
            : base(pvNetworkInterface, pvReceivedProtocol)
        {
        }

        public PWModuleCalibrationInfoResult Result { get; private set; }

        public override void ParseData()
        {
            object[] d = Parse((ulong)0, 0f, 0f, 0f, 0f);
            Result = new PWModuleCalibrationInfoResult((ulong)d[0], (float)d[1], (float)d[2], (float)d[3], (float)d[4]);
            ReceivedProtocol.ReceivedMac = Result.MacId;
        }
    }
}
