/*
 * Decodes a logged power-meter data reply into a PWCircleLogDataFlashEntry for the module whose
 * MAC the data carries. ParseData first reads a MAC and three unsigned values and resolves the
 * module through the network interface. It then picks one of two layouts by two characters of the
 * raw data. The constructor only stores the interface and the received protocol, so Result stays
 * null until ParseData runs.
 */
using System;
using System.Xml.Serialization;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Exceptions;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
    internal class PWPowerMeterLogDataReplyV1_0 :
        IPowerMeterLogDataByAbsReply,
        IReceivableCommand
    {
        public PWCircleLogDataFlashEntry Result { get; private set; }
        public IReceivedProtocol ReceivedProtocol {get; private set;}
        
        public void ParseData()
        {
            object[] retValues;
            // Template for the first layout, filled in order: MAC, clock value, firmware
            // timestamp, then the value passed as the entry's first number.
            object[] mac = { (ulong)0, (uint)0, (uint)0, (uint)0 };

            retValues = mac;

            retValues = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, retValues);

            // Indexer lookup by the parsed MAC; ReceivedMac is then taken from the module's own
            // MacId.
            PWModuleInterface pluginInterface = this.NetworkInterface[(ulong)retValues[0]];
            this.ReceivedProtocol.ReceivedMac = pluginInterface.MacId;

            // If the characters at indexes 16 and 17 are both '0', the first layout is used, with
            // a single-value clock, flag true and the firmware timestamp. Any other pair reparses
            // the data with the second template.
            if (this.ReceivedProtocol.Data[16] == '0' && this.ReceivedProtocol.Data[17] == '0')
            {
                PWClockInfo ci = new PWClockInfo((uint)retValues[1]);

                uint firmWareTimeStamp = (uint)retValues[2];

                this.Result = new PWCircleLogDataFlashEntry(pluginInterface, (uint)retValues[3], this.ReceivedProtocol.Data, ci, true, firmWareTimeStamp);
            }
            else
            {
                // Second layout: MAC, then two bytes and a ushort for the clock, an int log
                // interval, then the value passed as the entry's first number.
                object[] secValues = 
                {
                    (ulong)0,
                    (byte)0,
                    (byte)0,
                    (ushort)0,
                    0,
                    (uint)0
                };

                secValues = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, secValues);

                PWClockInfo ci = new PWClockInfo(
                    (byte)secValues[1],
                    (byte)secValues[2],
                    (ushort)secValues[3]
                    );

                int logInterval = (int)(secValues[4]);

                // Flag false marks the second layout, and the log interval takes the place of the
                // firmware timestamp.
                this.Result = new PWCircleLogDataFlashEntry(pluginInterface, (uint)secValues[5], this.ReceivedProtocol.Data, ci, false, logInterval);
            }
        }


        #region IReceivableCommand Members

        public PWNetworkInterface NetworkInterface { get; private set; }

        #endregion

        #region ICommand Members

        public string CommandNumber
        {
            // Looked up from the protocol definition by interface type on each access instead of
            // held as a constant.
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IPowerMeterLogDataByAbsReply)); }
        }

        #endregion

        #region IPluginVersion Members

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1,0); }
        }

        #endregion

        public PWPowerMeterLogDataReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            this.NetworkInterface = pvNetworkInterface;
            this.ReceivedProtocol = pvReceivedProtocol;
        }
    }
}
