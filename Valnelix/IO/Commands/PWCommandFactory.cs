using System;
using System.Threading;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Base;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands
{
    /// <summary>
    /// Creates requests (the implementation the command code table gives for the module's
    /// command group version, on the request protocol of the network's base version) and parses
    /// the data of received frames.
    /// </summary>
    internal class PWCommandFactory
    {
        private static PWCommandFactory _instance = new PWCommandFactory();
        private long _lastHandle;

        public static PWCommandFactory Instance
        {
            get { return _instance; }
        }

        private PWCommandFactory()
        {
        }

        public ISendableCommand CreateSendableCommand<T>(PWModuleInterface pvSender) where T : ISendableCommand
        {
            Type implementation = pvSender.ModuleInfo != null
                ? ProtocolDefinition.Instance.GetCommandImplementation(typeof(T), pvSender.ModuleInfo, null)
                : ProtocolDefinition.Instance.GetCommandImplementation(typeof(T), pvSender.CommandGroupVersion, null);
            if (implementation == null)
                throw new NotSupportedException("No implementation for " + typeof(T).Name);

            ISendableCommand command = (ISendableCommand)Activator.CreateInstance(implementation, true);
            command.CommandHandle = (ulong)Interlocked.Increment(ref _lastHandle);

            PWNetworkInterface network = pvSender.NetworkInterface;
            Type protocol = network != null && network.BaseVersion.Major < 2
                ? ProtoV1_0.GetRequestImplementation()
                : ProtoV2_0.GetRequestImplementation();
            // The request protocol attaches itself to the command.
            Activator.CreateInstance(protocol, pvSender, command);
            return command;
        }

        /// <summary>
        /// Reads the hex data left to right into values of the template's types: ulong 16
        /// characters, uint and int 8, ushort and short 4, byte and bool 2 (00 is false), float 8
        /// (IEEE 754), DateTime 8 (seconds since 1970; FFFFFFFF gives null) and PWStringData its
        /// length as plain text.
        /// </summary>
        public object[] ParseData(string pvData, object[] pvTemplate)
        {
            object[] result = new object[pvTemplate.Length];
            int pos = 0;
            for (int i = 0; i < pvTemplate.Length; i++)
            {
                object t = pvTemplate[i];
                if (t is ulong) { result[i] = PWHexEncoding.HexStringToUInt64(pvData.Substring(pos, 16)); pos += 16; }
                else if (t is uint) { result[i] = PWHexEncoding.HexStringToUInt32(pvData.Substring(pos, 8)); pos += 8; }
                else if (t is int) { result[i] = unchecked((int)PWHexEncoding.HexStringToUInt32(pvData.Substring(pos, 8))); pos += 8; }
                else if (t is ushort) { result[i] = PWHexEncoding.HexStringToUInt16(pvData.Substring(pos, 4)); pos += 4; }
                else if (t is short) { result[i] = PWHexEncoding.HexStringToInt16(pvData.Substring(pos, 4)); pos += 4; }
                else if (t is byte) { result[i] = PWHexEncoding.HexStringToUInt8(pvData.Substring(pos, 2)); pos += 2; }
                else if (t is bool) { result[i] = PWHexEncoding.HexStringToUInt8(pvData.Substring(pos, 2)) != 0; pos += 2; }
                else if (t is float) { result[i] = PWHexEncoding.HexStringToSingle(pvData.Substring(pos, 8)); pos += 8; }
                else if (t is DateTime)
                {
                    uint seconds = PWHexEncoding.HexStringToUInt32(pvData.Substring(pos, 8));
                    result[i] = seconds == uint.MaxValue ? (object)null : PWHexEncoding.TimestampToDateTime(seconds);
                    pos += 8;
                }
                else if (t is PWStringData)
                {
                    int length = ((PWStringData)t).Length;
                    PWStringData s = new PWStringData(length);
                    s.StringValue = pvData.Substring(pos, length);
                    result[i] = s;
                    pos += length;
                }
                else
                {
                    throw new ArgumentException("Unknown type (ParseData)");
                }
            }
            return result;
        }
    }
}
