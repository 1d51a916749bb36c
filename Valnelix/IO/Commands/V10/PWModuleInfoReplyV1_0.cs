/*
 * Parses a module-info reply payload into a PWModuleInfoResult. ParseData first brings the payload
 * to 58 characters, then reads the module type and a timestamp from fixed offsets at its end. It
 * asks ProtocolDefinition which command version that module type and timestamp map to, and that
 * version picks one of two field layouts for the full parse. If the length is wrong, the sent
 * command is marked as failed and Result stays null. If the parsed MAC resolves to a known module,
 * that MAC is copied onto the received protocol.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
    internal class PWModuleInfoReplyV1_0 : IModuleInfoReply
    {
        #region Properties

        public PWModuleInfoResult Result { get; private set; }

        public IReceivedProtocol ReceivedProtocol { get; private set; }

        public PWNetworkInterface NetworkInterface { get; private set; }

        public string CommandNumber
        {
            get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IModuleInfoReply)); }
        }

        public PWSimpleVersion Version
        {
            get { return new PWSimpleVersion(1, 0); }
        }

        #endregion Properties

        public PWModuleInfoReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
        {
            NetworkInterface = pvNetworkInterface;
            ReceivedProtocol = pvReceivedProtocol;
        }

        #region Methods

        public void ParseData()
        {
            // A 62-character payload has 4 extra leading characters, which are dropped so the rest
            // lines up with the 58-character layout. Any other length except 58 is rejected below.
            if (ReceivedProtocol.Data.Length == 62) ReceivedProtocol.Data = ReceivedProtocol.Data.Substring(4);
            if (ReceivedProtocol.Data.Length != 58)
            {
                // Result is not set on this path, and the return skips the MAC copy at the end.
                NetworkInterface.LogMessage("Invalid data format", PWMessageType.IOException);
                ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
                ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
                return;
            }
            var lOVersion = new object[] { new System.DateTime() };
            var lOType = new object[] { (byte)0 };
            // These two tail fields are parsed on their own before the full parse because they
            // decide which layout the whole payload uses. Characters 56–57 hold the module type
            // byte and characters 48–55 hold the timestamp.
            lOType = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data.Substring(56, 2), lOType);
            lOVersion = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data.Substring(48, 8), lOVersion);
            PWSimpleVersion lModVer = ProtocolDefinition.Instance.GetFirstProtocolVersionFromTimestamp((PWModuleType)(byte)lOType[0], (DateTime)lOVersion[0]).CommandVersion;
            object[] OData;
            // In the major ≥ 2 layout the clock is sent as two bytes plus a UInt16. The older
            // layout sends the clock as a single UInt32, so every later field index shifts.
            if (lModVer.Major >= 2)
            {
                OData = new object[] { (ulong)0, (byte)0, (byte)0, (UInt16)0, (UInt32)0, false, (byte)0, new PWStringData(12), new System.DateTime(), (byte)0 };
                OData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, OData);
                PWBasicModuleHz lHz;
                // The frequency byte maps 133 to Hz50 and 197 to Hz60; any other value gives
                // Unknown.
                if ((byte)OData[6] == 133)
                    lHz = PWBasicModuleHz.Hz50;
                else if ((byte)OData[6] == 197)
                    lHz = PWBasicModuleHz.Hz60;
                else
                    lHz = PWBasicModuleHz.Unknown;
                // The first byte is a year offset from 2000, so a value of 24 becomes 2024.
                var clkInfo = new PWClockInfo((byte)OData[1] + 2000, (byte)OData[2], (UInt16)OData[3]);
                // The network interface indexer looks up the module by the MAC in field 0. The
                // boolean in field 5 is passed inverted.
                Result = new PWModuleInfoResult(NetworkInterface[((ulong)OData[0])], clkInfo,
                    (UInt32)OData[4], !((bool)OData[5]), lHz, ((PWStringData)OData[7]).StringValue, ((DateTime)OData[8]), (PWModuleType)(Byte)OData[9]);
            }
            else
            {
                OData = new object[] { (ulong)0, (UInt32)0, (UInt32)0, false, (byte)0, new PWStringData(12), new System.DateTime(), (byte)0 };
                OData = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, OData);
                PWBasicModuleHz lHz;
                if ((byte)OData[4] == 133)
                    lHz = PWBasicModuleHz.Hz50;
                else if ((byte)OData[4] == 197)
                    lHz = PWBasicModuleHz.Hz60;
                else
                    lHz = PWBasicModuleHz.Unknown;
                var clkInfo = new PWClockInfo((UInt32)OData[1]);
                // This is the same mapping as the newer layout, with every index after the clock
                // shifted down by two.
                Result = new PWModuleInfoResult(NetworkInterface[((ulong)OData[0])], clkInfo, (UInt32)OData[2],
                    !((bool)OData[3]), lHz, ((PWStringData)OData[5]).StringValue, ((DateTime)OData[6]), (PWModuleType)(Byte)OData[7]);
            }
            // Module is null when the MAC is not known to this network interface; ReceivedMac is
            // then left unchanged.
            if (Result.Module != null) ReceivedProtocol.ReceivedMac = Result.Module.MacId;
        }

        #endregion Methods
    }
}
