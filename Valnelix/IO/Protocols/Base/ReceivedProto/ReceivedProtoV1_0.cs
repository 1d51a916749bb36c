/*
 * Represents one received V1.0 frame. The constructor stores the network interface, the command
 * interface type the frame was matched to, the data string and the CRC. Command, NetworkHandle and
 * ReceivedMac are filled in later through setters. FillSentAndReceived links the frame to the sent
 * command that owns it and creates the receivable implementation, passing the network interface
 * and this protocol to its constructor. ChecksumOk can succeed only after that, because the CRC is
 * computed over the implementation's command number followed by the data.
 */
using System;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Commands.V11;
using Valnelix.IO.Commands.V12;
using Valnelix.IO.Commands.V15;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.Commands.V24;
using Valnelix.IO.Commands.V27;
using Valnelix.IO.Commands.V30;
using Valnelix.IO.Commands.V40;
using Valnelix.IO.Commands.V41;
using Valnelix.IO.Commands.V50;
using Valnelix.IO.Commands.V52;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Protocols.Base.ReceivedProto
{
    /// <summary>
    /// Protocol V1.0
    /// </summary>
    internal class ReceivedProtoV1_0 : ProtoV1_0, IReceivedProtocol
    {
        #region Properties

        /// <summary>
        /// Received command types
        /// </summary>
        public Type CommandInterface { get; private set; }

        /// <summary>
        /// Received command string (4 chars)
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Received command implementation
        /// </summary>
        public IReceivableCommand ReceivedCommand { get; set; }

        /// <summary>
        /// Sent command implementation
        /// </summary>
        public ISendableCommand SentCommand { get; set; }

        public bool ChecksumOk
        {
            // The CRC16 of CommandNumber concatenated with Data is compared as a string with the
            // received Crc; while no implementation has been created, the result is false.
            get { return ReceivedCommand != null && this.Crc == CRC16.GetCRC16(ReceivedCommand.CommandNumber + this.Data); }
        }

        public PWNetworkInterface NetworkInterface { get; private set; }

        /// <summary>
        /// NetworkHandle used in signal quality communication
        /// </summary>
        public ushort? NetworkHandle { get; set; }

        public string Crc { get; private set; }

        public string Data { get; set; }

        #endregion

        /// <summary>
        /// Create V1.0 command received protocol
        /// </summary>
        public ReceivedProtoV1_0(PWNetworkInterface pvNetworkInterface, Type pvCommandInterface, string pvData, string pvCrc)
        {
            // CommandInterface stays fixed from here on; FillSentAndReceived receives the type to
            // instantiate as a separate argument.
            this.CommandInterface = pvCommandInterface;
            this.NetworkInterface = pvNetworkInterface;

            this.Crc = pvCrc;

            this.Data = pvData;
        }

        public ulong ReceivedMac { get; set; }

        /// <summary>
        /// Parse received command to implementation
        /// </summary>
        public void FillSentAndReceived(Type pvReceivedCommand, ISendableCommand owner)
        {
            // SentCommand is stored first because both the ack branch and the generic branch read
            // it, so owner must not be null for those paths.
            this.SentCommand = owner;

            Type typeImpl;
            // For acks, the implementation version follows the sender module's info, or 1.0 when
            // that info is null; the received Command string is also passed to the lookup.
            if (pvReceivedCommand == typeof(Valnelix.IO.Commands.Interfaces.Receivable.IAckReply))
            {
                // special ack version finding
                if (this.SentCommand.RequestProtocol.Sender.ModuleInfo == null)
                {
                    typeImpl = ProtocolDefinition.Instance.GetCommandImplementation(pvReceivedCommand, new PWSimpleVersion(1, 0), this.Command);
                }
                else
                {
                    typeImpl = ProtocolDefinition.Instance.GetCommandImplementation(pvReceivedCommand, this.SentCommand.RequestProtocol.Sender.ModuleInfo, this.Command);
                }

                // Activator picks the constructor that takes the network interface and this
                // protocol, which lets the implementation read Data and write values such as
                // ReceivedMac back.
                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(
                    typeImpl,
                    this.NetworkInterface,
                    this);

            }
            // special join permission request
            else if (pvReceivedCommand == typeof(Valnelix.IO.Commands.Interfaces.Receivable.IJoinPermissionRequest))
            {
                typeImpl = typeof(PWJoinPermissionRequestV1_0);

                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(
                    typeImpl,
                    this.NetworkInterface,
                    this);

            }
            // special announce awake request
            else if (pvReceivedCommand == typeof(Valnelix.IO.Commands.Interfaces.Receivable.IAnnounceAwakeRequest))
            {
                typeImpl = typeof(PWAnnounceAwakeRequestV1_0);

                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(
                    typeImpl,
                    this.NetworkInterface,
                    this);

            }
            // special Broadcast Switch Group reply
            else if (pvReceivedCommand == typeof(Valnelix.IO.Commands.Interfaces.Receivable.IBroadcastGroupSwitchReply))
            {
                typeImpl = typeof(PWBroadcastGroupSwitchReplyV1_0);

                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(
                    typeImpl,
                    this.NetworkInterface,
                    this);
                
            }
            // special module joined
            else if (pvReceivedCommand == typeof(Valnelix.IO.Commands.Interfaces.Receivable.IModuleJoinedRequest))
            {
                typeImpl = typeof(PWModuleJoinedNetworkRequestV2_4);

                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(
                    typeImpl,
                    this.NetworkInterface,
                    this);
                
            }
            // special esw send reply
            else if (pvReceivedCommand == typeof(Valnelix.IO.Commands.Interfaces.Receivable.IESWSendReply))
            {
                typeImpl = typeof(PWEswImageSendReplyV1_0);

                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(
                    typeImpl,
                    this.NetworkInterface,
                    this);
                
            }
            // special sense report
            else if (pvReceivedCommand == typeof(Valnelix.IO.Commands.Interfaces.Receivable.ISenseReportRequest))
            {
                typeImpl = typeof(PWSenseReportRequestV1_0);

                this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(
                    typeImpl,
                    this.NetworkInterface,
                    this);
            }
            else
            {
                // generic version finder
                if (this.SentCommand.ReplyType != null && SentCommand.ReplyType.ClassImplementsInterface(pvReceivedCommand))
                {
                    this.ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(
                        this.SentCommand.ReplyType,
                        this.NetworkInterface,
                        this);
                }
            }
        }

        public new string ToString()
        {
            // The text is this protocol's fields followed by the received command's fields, when
            // there is a received command.
            string str = PWToStringObject.TypeToString(this);

            if(this.ReceivedCommand != null)
                str += PWToStringObject.TypeToString(this.ReceivedCommand);

            return str;
        }
    }
}
